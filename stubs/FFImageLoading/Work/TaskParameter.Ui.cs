// Stand-in for the Xamarin.FFImageLoading package: TaskParameter, the members the UI library (002) uses: the path
// of the image and Into (an ImageView shows the file).
using System.Threading.Tasks;

namespace FFImageLoading.Work
{
    public partial class TaskParameter
    {
        /// <summary>The file the image is loaded from.</summary>
        public string Path => _path;
    }
}
