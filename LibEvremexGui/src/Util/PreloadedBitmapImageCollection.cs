/*
 * Loads a fixed list of packed application images in the background and serves them from a
 * dictionary by image name. Load returns at once while a thread-pool task builds one frozen
 * BitmapImage per name, waits for all of them, then adds each to the dictionary, so TryGet finds
 * nothing until that fill is done.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System;
using System.Linq;

namespace LibEvremexGui.Util
{
    public class PreloadedBitmapImageCollection
    {
        private const string Pack = "pack://application:,,,";

        private readonly string _basePath;
        private readonly Dictionary<string, BitmapImage> _preloadedImages;
        private readonly int _decodeWidth;
        private readonly int _decodeHeight;

        private PreloadedBitmapImageCollection(in string basePath, List<string> images, int decodeWidth = 0, int decodeHeight = 0)
        {
            _basePath = $"{Pack}/{basePath}";
            _preloadedImages = new Dictionary<string, BitmapImage>(images.Count);
            _decodeWidth = decodeWidth;
            _decodeHeight = decodeHeight;

            Task.Run(() =>
            {
                // If any load fails, Result throws and nothing is added; a repeated name makes Add
                // throw and stops later additions.
                Task.WhenAll(images.Select(PreloadBitmapImage).AsParallel().WithDegreeOfParallelism(images.Count).WithExecutionMode(ParallelExecutionMode.ForceParallelism).WithCancellation(CancellationToken.None).WithMergeOptions(ParallelMergeOptions.NotBuffered)).Result
                    .ToList().ForEach(preloadedImage => { _preloadedImages.Add(preloadedImage.Key, preloadedImage.Value); } );
            });
        }

        public static PreloadedBitmapImageCollection Load(in string basePath, List<string> images, int decodeWidth = 0, int decodeHeight = 0)
        {
            return new PreloadedBitmapImageCollection(basePath, images, decodeWidth, decodeHeight);
        }

        public bool TryGet(in string imageName, out BitmapImage image)
        {
            return _preloadedImages.TryGetValue(imageName, out image);
        }

        private Task<KeyValuePair<string, BitmapImage>> PreloadBitmapImage(string imageName)
        {
            return Task.Run(() =>
            {
                var image = new BitmapImage();

                image.BeginInit();

                image.CreateOptions = BitmapCreateOptions.DelayCreation | BitmapCreateOptions.IgnoreColorProfile;

                // Zero keeps the native size; setting only one dimension scales the other to keep
                // the aspect ratio.
                if (_decodeWidth > 0) image.DecodePixelWidth = _decodeWidth;
                if (_decodeHeight > 0) image.DecodePixelHeight = _decodeHeight;

                image.CacheOption = BitmapCacheOption.OnLoad;

                image.UriSource = new Uri($"{_basePath}/{imageName}");

                image.EndInit();

                // Freezing after EndInit lets the image, built on a pool thread, be used from the
                // UI thread.
                image.Freeze();

                return new KeyValuePair<string, BitmapImage>(imageName, image);
            });
        }
    }
}
