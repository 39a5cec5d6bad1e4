using System;
using Autodesk.Bcg;
using Autodesk.Bcg.Diagnostics;
using Autodesk.C4R.PAC.Core.Settings;
using Unity;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// Hands the file activity in the cache folder to the cache manager until it is disposed.
    /// </summary>
    public class ActivityListener : IDisposable
    {
        private readonly IActivityManager _activityManager;

        public ActivityListener(IExecutionContext context, ILog log, IActivityManager activityManager, ICacheManager cache)
        {
            _activityManager = activityManager;
            var cacheFolder = context.Container.Resolve<ISettingsManager>().CacheFolderPath;
            _activityManager.Start(cacheFolder, cache.OnCacheActivity);
            log.Info($"Listening to file activity in {cacheFolder}.");
        }

        public void Dispose() => _activityManager.Stop();
    }
}
