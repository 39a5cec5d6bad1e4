/*
 * Starts the built PAC.exe under mono from a copied folder, with its own app config. That config
 * points the service config at a local file, polls every second and picks sign-in option 1. The
 * test then reads the log until it holds the expected start lines.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Autodesk.C4R.PAC.Tests
{
    public class StartTests
    {
        [Fact]
        public void PacStartsLogsAndPollsTheConfig()
        {
            var folder = TestSupport.NewFolder();
            // The copy lets the test write its own PAC.exe.config without changing the build
            // output that other tests use.
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            var configPath = Path.Combine(folder, "config.json");
            File.WriteAllText(configPath, "{}");
            File.WriteAllText(Path.Combine(folder, "PAC.exe.config"), $@"<configuration>
  <runtime><legacyUnhandledExceptionPolicy enabled=""1"" /></runtime>
  <appSettings>
    <add key=""ServiceConfigLocation"" value=""{new Uri(configPath)}"" />
    <add key=""PollConfigFrequencySec"" value=""1"" />
    <add key=""SSOMiddlewareOption"" value=""1"" />
  </appSettings>
</configuration>");
            var startInfo = new ProcessStartInfo("mono", "PAC.exe") { WorkingDirectory = folder, UseShellExecute = false };
            // Moves the process's data folder into the test folder, which is where logPath expects
            // the log to be.
            startInfo.EnvironmentVariables["XDG_DATA_HOME"] = folder;
            var logPath = Path.Combine(folder, "Autodesk", "Revit", "PacCache", "Logs", "pac.log");
            // The lines are JSON-quoted because each log message is written as JSON. The third
            // line is only a tail, because the user name before it varies.
            var expected = new[]
            {
                "\"Successfully initialized PAC logging.\"",
                "\"Successfully started CloudConfigPoller with 1 seconds interval.\"",
                "signed in through the IDSDK middleware.\"",
                "\"Refresh cloud config from Cloud Front.\"",
            };

            var log = "";
            using (var pac = Process.Start(startInfo))
            {
                // Tries up to 600 times, 100 ms apart, about 60 seconds in all, and reads the
                // whole log each time. The log file appears only once logging is set up.
                for (var i = 0; i < 600 && !expected.All(log.Contains); i++)
                {
                    Thread.Sleep(100);
                    log = File.Exists(logPath) ? File.ReadAllText(logPath) : "";
                }
                // PAC keeps running, so it is killed. The assertion then checks the last text that
                // was read.
                pac.Kill();
            }

            Assert.All(expected, line => Assert.Contains(line, log));
        }
    }
}
