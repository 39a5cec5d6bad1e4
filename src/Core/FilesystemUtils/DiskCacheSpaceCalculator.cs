using System.IO;
using System.Linq;

namespace Autodesk.C4R.PAC.Core.FilesystemUtils
{
    public interface IDiskCacheSpaceCalculator
    {
        long GetUsedBytes(string folder);
    }

    /// <summary>
    /// Measures the bytes that the files in a folder and its subfolders take.
    /// </summary>
    public class DiskCacheSpaceCalculator : IDiskCacheSpaceCalculator
    {
        public long GetUsedBytes(string folder) =>
            new DirectoryInfo(folder).EnumerateFiles("*", SearchOption.AllDirectories).Sum(file => file.Length);
    }
}
