/*
 * Chooses the help link for the highest installed Revit version. It looks in the cloud config
 * under HelpLinks, then under that version's year, then under the culture name, falling back to
 * en-US. When there are no versions or no link, it logs why and returns null.
 */
using System.Globalization;
using System.Linq;
using Autodesk.Bcg.Diagnostics;
using Autodesk.C4R.PAC.Core.FilesystemUtils;

namespace Autodesk.C4R.PAC.Core.HelpingSystem
{
    public interface IHelpLinksProvider
    {
        string GetHelpLink();
    }

    /// <summary>
    /// Reads the cloud config's help link for the newest installed Revit version in the given
    /// culture, or else in en-US.
    /// </summary>
    public class HelpLinksProvider : IHelpLinksProvider
    {
        private const string DefaultCulture = "en-US";
        private readonly ICloudConfigClient _cloudConfigClient;
        private readonly ILog _log;
        private readonly IInstalledRevitDetector _installedRevitDetector;
        private readonly CultureInfo _culture;

        public HelpLinksProvider(ICloudConfigClient cloudConfigClient, ILog log, IInstalledRevitDetector installedRevitDetector, CultureInfo culture)
        {
            _cloudConfigClient = cloudConfigClient;
            _log = log;
            _installedRevitDetector = installedRevitDetector;
            _culture = culture;
        }

        public string GetHelpLink()
        {
            // The list is built once, because the detector's sequence is used twice, for Count and
            // for Max.
            var versions = _installedRevitDetector.GetInstalledVersions().ToList();
            if (versions.Count == 0)
            {
                _log.Info("No help link: no installed Revit version was found.");
                return null;
            }

            // With 2023 and 2024 installed, the key is "2024".
            var newest = versions.Max().ToString();
            // Each step is null-conditional, so a null config, a missing HelpLinks object or a
            // missing year all end in a null links value rather than an exception.
            var links = _cloudConfigClient.Config?["HelpLinks"]?[newest];
            // For links {"en-US": "en", "de-DE": "de"}, the culture de-DE gives "de" and fr-FR
            // falls back to "en".
            var link = (string)(links?[_culture.Name] ?? links?[DefaultCulture]);
            if (link == null)
            {
                _log.Info($"No help link: the cloud config has none for Revit {newest}.");
            }
            return link;
        }
    }
}
