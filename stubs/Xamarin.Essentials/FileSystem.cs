// Stand-in for the Xamarin.Essentials package: FileSystem, the app's own data folder.
using System.IO;

namespace Xamarin.Essentials
{
    public static partial class FileSystem
    {
        /// <summary>
        /// The host sets it to the app's data folder; by default a folder under the temp folder.
        /// </summary>
        public static string AppDataDirectory { get; set; } = Path.Combine(Path.GetTempPath(), "observation-app-data", "files");
    }
}
