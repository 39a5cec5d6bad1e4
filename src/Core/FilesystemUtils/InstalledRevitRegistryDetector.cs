/*
 * Finds the installed Revit versions from the registry. Each subkey of Revit's local-machine key
 * whose name is an integer counts as one version.
 */
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.C4R.PAC.Core.FilesystemUtils
{
    public interface IInstalledRevitDetector
    {
        IEnumerable<int> GetInstalledVersions();
    }

    /// <summary>
    /// The installed Revit versions are the year-named subkeys of Revit's registry key.
    /// </summary>
    public class InstalledRevitRegistryDetector : IInstalledRevitDetector
    {
        private readonly IRegistryAccessWrapper _registry;

        public InstalledRevitRegistryDetector(IRegistryAccessWrapper registry)
        {
            _registry = registry;
        }

        /// <summary>
        /// Names that don't parse are dropped, so subkeys "2023", "2024" and "Shared" give 2023 and
        /// 2024. A missing key gives an empty sequence.
        /// </summary>
        public IEnumerable<int> GetInstalledVersions() =>
            _registry.GetLocalMachineSubKeyNames(@"SOFTWARE\Autodesk\Revit")
                .Where(name => int.TryParse(name, out _))
                .Select(int.Parse);
    }
}
