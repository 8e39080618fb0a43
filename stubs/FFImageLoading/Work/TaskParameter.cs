// Stand-in for the Xamarin.FFImageLoading package: TaskParameter, one image to load and how (decoded, scaled and encoded with SkiaSharp).
using System;
using System.IO;
using System.Threading.Tasks;
using FFImageLoading.Config;
using SkiaSharp;

namespace FFImageLoading.Work
{
    public partial class TaskParameter
    {
        private readonly Configuration _config;
        private readonly string _path;
        private int _downSampleWidth;
        private int _downSampleHeight;
        private bool? _allowUpscale;

        internal TaskParameter(Configuration config, string path)
        {
            _config = config;
            _path = path;
        }

        /// <summary>
        /// The image is scaled to fit within width x height (0: that side is free), keeping its
        /// aspect ratio; allowUpscale null takes the configuration's setting.
        /// </summary>
        public TaskParameter DownSample(int width = 0, int height = 0, bool? allowUpscale = null)
        {
            _downSampleWidth = width;
            _downSampleHeight = height;
            _allowUpscale = allowUpscale;
            return this;
        }

        /// <summary>
        /// The loaded (and down-sampled) image as a JPEG stream at the given quality (0-100).
        /// </summary>
        public Task<Stream> AsJPGStreamAsync(int quality = 80)
        {
            return Task.Run<Stream>(() =>
            {
                using (var original = SKBitmap.Decode(_path) ?? throw new IOException("Unable to decode image: " + _path))
                {
                    var scale = Math.Min(
                            _downSampleWidth > 0 ? (double)_downSampleWidth / original.Width : double.MaxValue,
                            _downSampleHeight > 0 ? (double)_downSampleHeight / original.Height : double.MaxValue);
                    if (scale == double.MaxValue || (scale > 1 && !(_allowUpscale ?? _config.AllowUpscale)))
                        scale = 1;
                    var width = Math.Max(1, (int)Math.Round(original.Width * scale));
                    var height = Math.Max(1, (int)Math.Round(original.Height * scale));
                    using (var scaled = scale == 1 ? original.Copy() : original.Resize(new SKImageInfo(width, height),
                            new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear)))
                    using (var image = SKImage.FromBitmap(scaled))
                    using (var data = image.Encode(SKEncodedImageFormat.Jpeg, quality))
                    {
                        _config.Logger?.Debug($"Image {_path} {original.Width}x{original.Height} encoded as {width}x{height} JPEG");
                        return new MemoryStream(data.ToArray());
                    }
                }
            });
        }
    }
}
