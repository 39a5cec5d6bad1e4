/*
 * Reads the config from local files through file URIs. One test checks that a poller reloads a
 * changed file. The other checks that a config cached by one SettingsManager is loaded into a
 * client that could not fetch one.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Threading;
using Autodesk.C4R.PAC.Core;
using Autodesk.C4R.PAC.Core.Settings;
using Xunit;

namespace Autodesk.C4R.PAC.Tests
{
    public class CloudConfigTests
    {
        [Fact]
        public void PollerRefreshPicksUpAChangedConfig()
        {
            var configPath = Path.Combine(TestSupport.NewFolder(), "config.json");
            File.WriteAllText(configPath, "{\"Version\": 1}");
            var client = new CloudConfigClient();
            client.Init(new Uri(configPath));
            var log = new RecordingLog();

            // The test App.config polls every second.
            using (new CloudConfigPoller(client, log))
            {
                File.WriteAllText(configPath, "{\"Version\": 2}");
                // Polls up to 100 times, 100 ms apart, giving the poller's threads up to about 10
                // seconds to replace the config.
                for (var i = 0; i < 100 && (int)client.Config["Version"] != 2; i++)
                {
                    Thread.Sleep(100);
                }
            }

            Assert.Equal(2, (int)client.Config["Version"]);
        }

        [Fact]
        public void SettingsCacheRestoresTheConfigWhenTheFetchFails()
        {
            var folder = TestSupport.NewFolder();
            var configPath = Path.Combine(folder, "config.json");
            File.WriteAllText(configPath, "{\"Version\": 1}");
            var log = new RecordingLog();
            var online = new CloudConfigClient();
            online.Init(new Uri(configPath));
            // The config was fetched, so this manager writes settings.json into the same folder.
            new SettingsManager(online, log, new FileSystem(), folder);

            // With the file gone, the fetch fails inside Init, which leaves the config null.
            File.Delete(configPath);
            var offline = new CloudConfigClient();
            offline.Init(new Uri(configPath));
            Assert.Null(offline.Config);
            // Finds settings.json and parses it into the offline client, logging that it used the
            // cached copy.
            new SettingsManager(offline, log, new FileSystem(), folder);

            Assert.Equal(1, (int)offline.Config["Version"]);
            Assert.Contains(log.Lines, line => line.StartsWith("Could not fetch the cloud config, using the one cached"));
        }
    }
}
