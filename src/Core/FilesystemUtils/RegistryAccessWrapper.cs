using Microsoft.Win32;

namespace Autodesk.C4R.PAC.Core.FilesystemUtils
{
    public interface IRegistryAccessWrapper
    {
        string[] GetLocalMachineSubKeyNames(string keyPath);
    }

    /// <summary>
    /// Reads the local machine's registry; a missing key has no subkeys.
    /// </summary>
    public class RegistryAccessWrapper : IRegistryAccessWrapper
    {
        public string[] GetLocalMachineSubKeyNames(string keyPath)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                return key?.GetSubKeyNames() ?? new string[0];
            }
        }
    }
}
