/*
 * Periodically asks the injected cloud config client to refresh, on a timer whose interval comes
 * from the optional PollConfigFrequencySec app setting or defaults to three days. The constructor
 * reads the setting, wires the tick handler and starts the timer, so the first refresh happens one
 * interval after construction. Each tick logs the attempt and catches and logs any failure. The
 * timer is static, so all instances share it, and disposing any instance disposes it for all of
 * them.
 */
using System;
using System.Timers;
using Autodesk.Bcg.Diagnostics;
using System.Configuration;
using Autodesk.C4R.PAC.Core;

namespace Autodesk.C4R.PAC
{
    internal class CloudConfigPoller : IDisposable
    {
        private readonly ICloudConfigClient _cloudConfigClient;
        /// <summary>
        /// Three days is 259,200 seconds, used when the setting is missing or blank.
        /// </summary>
        private readonly static int DefaultPollConfigFrequencySecs = (int)TimeSpan.FromDays(3).TotalSeconds;
		private static readonly Timer PollerTimer = new Timer();
        private readonly ILog _logger;

        public CloudConfigPoller( ICloudConfigClient cloudConfigClient, ILog logger)
        {
            // Optional user setting in PAC'S app.config file
            var pollConfigFrequency = ConfigurationManager.AppSettings["PollConfigFrequencySec"];
            // A non-numeric value makes Convert.ToInt32 throw, so the constructor fails before the
            // timer is configured or started.
            var pollConfigFrequencySecs = string.IsNullOrWhiteSpace(pollConfigFrequency) ? DefaultPollConfigFrequencySecs : Convert.ToInt32(pollConfigFrequency);

            _cloudConfigClient = cloudConfigClient;
            _logger = logger;

            PollerTimer.AutoReset = true;
            // Example: the default 259,200 s becomes 259,200,000 ms; the product is int
            // arithmetic, so settings above 2,147,483 s do not fit in it.
            PollerTimer.Interval = pollConfigFrequencySecs *1000;  // in milliseconds
            // Each constructed instance adds one more handler to the shared static timer.
            PollerTimer.Elapsed += RefreshCloudConfig;
            PollerTimer.Start();

            _logger.Info($"Successfully started {nameof(CloudConfigPoller)} with {pollConfigFrequencySecs} seconds interval.");
        }

        private void RefreshCloudConfig(object src, ElapsedEventArgs e)
        {
            try
            {
                _logger.Info("Refresh cloud config from Cloud Front.");
                _cloudConfigClient.Refresh();
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to refresh cloud config!", ex);
            }
        }
        private bool _disposedValue;
        protected virtual void Dispose(bool disposing)
        {
            // The flag keeps a second Dispose call from touching the timer again, and a call with
            // disposing false does nothing.
            if (!_disposedValue && disposing)
            {
                PollerTimer.Dispose();
                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
