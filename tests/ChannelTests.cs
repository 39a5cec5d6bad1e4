/*
 * Runs the core's two paths end to end. In the first, a help request travels from the tray channel
 * through CacheManager and HelpLinksProvider, with the config read from a local file and the Revit
 * key written into Mono's registry folder. In the second, a write into the cache folder goes
 * through the watcher and CacheManager and comes out as a size status on the core-to-tray channel.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.IO.Abstractions;
using Autodesk.Bcg;
using Autodesk.C4R.PAC.Core;
using Autodesk.C4R.PAC.Core.FilesystemUtils;
using Autodesk.C4R.PAC.Core.HelpingSystem;
using Autodesk.C4R.PAC.Core.Settings;
using Microsoft.Win32;
using RevitAccelerator.UiInterop;
using RevitAccelerator.UiInterop.Eventing;
using Unity;
using Xunit;

namespace Autodesk.C4R.PAC.Tests
{
    public class ChannelTests
    {
        [Fact]
        public void HelpRequestGetsTheLinkOfTheNewestVersionInTheCulture()
        {
            // Mono keeps the local machine's registry in this folder.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", TestSupport.NewFolder());
            // WebClient reads a file URI, so the config needs no server.
            var configPath = Path.Combine(TestSupport.NewFolder(), "config.json");
            // Only 2024 has de-DE, and 2023's "old" link would show up only if the lower version
            // were chosen.
            File.WriteAllText(configPath, "{\"HelpLinks\": {\"2023\": {\"en-US\": \"old\"}, \"2024\": {\"en-US\": \"en\", \"de-DE\": \"de\"}}}");
            var client = new CloudConfigClient();
            client.Init(new Uri(configPath));
            var log = new RecordingLog();
            // With two year keys, the newest, 2024, must be chosen.
            using (var revit = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Autodesk\Revit"))
            {
                revit.CreateSubKey("2023").Close();
                revit.CreateSubKey("2024").Close();
            }

            Assert.Equal("de", RequestHelp(client, log, "de-DE"));
            Assert.Equal("en", RequestHelp(client, log, "fr-FR"));

            // Without the key, the wrapper returns no names, so no link is published and the
            // provider logs the reason.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Autodesk\Revit");
            Assert.Null(RequestHelp(client, log, "de-DE"));
            Assert.Contains("No help link: no installed Revit version was found.", log.Lines);
        }

        /// <summary>
        /// Each call builds fresh channels and disposes them, so handlers from earlier calls don't
        /// pile up.
        /// </summary>
        private static string RequestHelp(ICloudConfigClient client, RecordingLog log, string culture)
        {
            using (var uiToCore = new PacEventManager("UI-Core-Channel", log))
            using (var coreToUi = new PacEventManager("Core-UI-Channel", log))
            {
                string link = null;
                coreToUi.Subscribe(PacEvents.HelpLink, published => link = published);
                var detector = new InstalledRevitRegistryDetector(new RegistryAccessWrapper());
                var helpLinksProvider = new HelpLinksProvider(client, log, detector, new CultureInfo(culture));
                // The null settings and calculator are never touched, because the help path uses
                // neither of them.
                new CacheManager(null, null, log).SetupCommunicationWithUI(uiToCore, coreToUi, helpLinksProvider);
                // Publishing is synchronous, so link is already set when this returns.
                uiToCore.Publish(PacEvents.HelpRequested, null);
                return link;
            }
        }

        [Fact]
        public void FileWrittenInTheCacheFolderSendsTheNewSize()
        {
            var log = new RecordingLog();
            // The client is never initialised, so its config is null. The new folder holds no
            // settings.json, so the manager only logs an error and names the cache folder.
            var settingsManager = new SettingsManager(new CloudConfigClient(), log, new FileSystem(), TestSupport.NewFolder());
            var context = ApplicationServices.Context;
            // ActivityListener resolves the settings from the process-wide container, so the
            // registration must come before the listener.
            context.Container.RegisterInstance<ISettingsManager>(settingsManager);
            var cache = new CacheManager(settingsManager, new DiskCacheSpaceCalculator(), log);
            // Creates the Cache folder, which must exist before the watcher can be built on it.
            cache.Init();
            // Statuses arrive on the watcher's threads, so the collection both synchronises them
            // and lets the test wait.
            var statuses = new BlockingCollection<string>();
            using (var uiToCore = new PacEventManager("UI-Core-Channel", log))
            using (var coreToUi = new PacEventManager("Core-UI-Channel", log))
            using (new ActivityListener(context, log, new ActivityManager(), cache))
            {
                coreToUi.Subscribe(PacEvents.CacheStatus, statuses.Add);
                // Must come before the write, because OnCacheActivity publishes on the channel
                // stored here.
                cache.SetupCommunicationWithUI(uiToCore, coreToUi, null);
                // One write can raise several events, and the earlier ones may report a smaller
                // size.
                File.WriteAllBytes(Path.Combine(settingsManager.CacheFolderPath, "model.rvt"), new byte[1234]);

                // Waits up to 10 seconds for each next status and stops at the first one that
                // reports all 1234 bytes. A timeout ends the loop and fails the test.
                while (statuses.TryTake(out var status, TimeSpan.FromSeconds(10)))
                {
                    if (status == "PAC cache uses 1234 bytes")
                    {
                        return;
                    }
                }
                Assert.Fail("No status with the new size.");
            }
        }
    }
}
