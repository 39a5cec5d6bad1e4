/*
 * Ties the cache folder to the tray channels. Init creates the folder and logs its size.
 * SetupCommunicationWithUI keeps the core-to-tray channel and answers help requests from the tray.
 * OnCacheActivity measures the folder again and publishes the result. OnCacheActivity publishes on
 * the kept channel, so SetupCommunicationWithUI must run before the first activity arrives.
 */
using System.IO;
using Autodesk.Bcg.Diagnostics;
using Autodesk.C4R.PAC.Core.FilesystemUtils;
using Autodesk.C4R.PAC.Core.HelpingSystem;
using Autodesk.C4R.PAC.Core.Settings;
using RevitAccelerator.UiInterop;
using RevitAccelerator.UiInterop.Eventing;

namespace Autodesk.C4R.PAC.Core
{
    public interface ICacheManager
    {
        void Init();
        void SetupCommunicationWithUI(PacEventManager uiToCoreEventManager, PacEventManager coreToUiEventManager, IHelpLinksProvider helpLinksProvider);
        void OnCacheActivity(string path);
    }

    /// <summary>
    /// Keeps PAC's cache folder, sends its size to the tray and answers the tray's help requests.
    /// </summary>
    public class CacheManager : ICacheManager
    {
        private readonly ISettingsManager _settingsManager;
        private readonly IDiskCacheSpaceCalculator _diskCacheSpaceCalculator;
        private readonly ILog _log;
        private PacEventManager _coreToUiEventManager;

        public CacheManager(ISettingsManager settingsManager, IDiskCacheSpaceCalculator diskCacheSpaceCalculator, ILog log)
        {
            _settingsManager = settingsManager;
            _diskCacheSpaceCalculator = diskCacheSpaceCalculator;
            _log = log;
        }

        public void Init()
        {
            // Does nothing if the folder exists. It has to run before GetStatus, because measuring
            // a missing folder throws.
            Directory.CreateDirectory(_settingsManager.CacheFolderPath);
            _log.Info($"Cache folder {_settingsManager.CacheFolderPath}: {GetStatus()}");
        }

        public void SetupCommunicationWithUI(PacEventManager uiToCoreEventManager, PacEventManager coreToUiEventManager, IHelpLinksProvider helpLinksProvider)
        {
            _coreToUiEventManager = coreToUiEventManager;
            // The request's payload is ignored. The link is looked up again on every request, so a
            // newly installed version or a newer config takes effect without a restart.
            uiToCoreEventManager.Subscribe(PacEvents.HelpRequested, _ =>
            {
                var link = helpLinksProvider.GetHelpLink();
                // With no link, nothing is published and the tray gets no answer.
                if (link != null)
                {
                    coreToUiEventManager.Publish(PacEvents.HelpLink, link);
                }
            });
        }

        /// <summary>
        /// Runs on the watcher's threads, once per file event. One file write can raise several
        /// events, and each one measures the whole folder again.
        /// </summary>
        public void OnCacheActivity(string path)
        {
            var status = GetStatus();
            _log.Info($"Cache activity on {path}: {status}");
            _coreToUiEventManager.Publish(PacEvents.CacheStatus, status);
        }

        /// <summary>
        /// One 1234-byte file in the folder gives "PAC cache uses 1234 bytes".
        /// </summary>
        private string GetStatus() => $"PAC cache uses {_diskCacheSpaceCalculator.GetUsedBytes(_settingsManager.CacheFolderPath)} bytes";
    }
}
