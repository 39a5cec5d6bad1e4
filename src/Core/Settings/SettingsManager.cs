using System.IO.Abstractions;
using Autodesk.Bcg.Diagnostics;
using Newtonsoft.Json.Linq;

namespace Autodesk.C4R.PAC.Core.Settings
{
    public interface ISettingsManager
    {
        string CacheFolderPath { get; }
    }

    /// <summary>
    /// Keeps the cloud config fetched at start in the settings cache, and loads it back into the
    /// client when the start could not fetch one. Names the cache folder.
    /// </summary>
    public class SettingsManager : ISettingsManager
    {
        public SettingsManager(ICloudConfigClient cloudConfigClient, ILog log, IFileSystem fileSystem, string rootCachePath)
        {
            CacheFolderPath = fileSystem.Path.Combine(rootCachePath, "Cache");
            var settingsCachePath = fileSystem.Path.Combine(rootCachePath, "settings.json");
            if (cloudConfigClient.Config != null)
            {
                fileSystem.File.WriteAllText(settingsCachePath, cloudConfigClient.Config.ToString());
                log.Info($"Cached the cloud config in {settingsCachePath}.");
            }
            else if (fileSystem.File.Exists(settingsCachePath))
            {
                cloudConfigClient.Config = JObject.Parse(fileSystem.File.ReadAllText(settingsCachePath));
                log.Info($"Could not fetch the cloud config, using the one cached in {settingsCachePath}.");
            }
            else
            {
                log.Error("Could not fetch the cloud config, and none is cached.");
            }
        }

        public string CacheFolderPath { get; }
    }
}
