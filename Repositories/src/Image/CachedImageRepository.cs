/*
 * Keeps the images the screens show, loaded once per Uri into frozen bitmaps that any thread may
 * use. An image that can't be loaded gives null, and callers then show NoImageBitmap, a blank
 * placeholder. CacheAndValidateIntergity drops the cached images whose files are gone, so they are
 * read again or reported missing on the next request.
 */
namespace Repositories.Image
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Interfaces.Repository;

    /// <summary>
    /// Кэш изображений.
    /// </summary>
    internal class CachedImageRepository : Repository, ICachedImageRepository
    {
        private readonly Dictionary<Uri, BitmapImage> cache = new Dictionary<Uri, BitmapImage>();

        private BitmapImage noImageBitmap;

        private Brush noImageBrush;

        public BitmapImage NoImageBitmap
        {
            get { return this.noImageBitmap ?? (this.noImageBitmap = CreateBlankBitmap()); }
        }

        public Brush NoImageBrush
        {
            get { return this.noImageBrush ?? (this.noImageBrush = CreateBrush(this.NoImageBitmap, Stretch.Uniform, AlignmentY.Top)); }
        }

        public void ClearCache()
        {
            lock (this.cache)
            {
                this.cache.Clear();
            }
        }

        public void CacheAndValidateIntergity(Action completeCallback = null)
        {
            lock (this.cache)
            {
                foreach (var uri in this.cache.Keys.Where(o => o.IsFile && !File.Exists(o.LocalPath)).ToArray())
                {
                    this.cache.Remove(uri);
                }
            }

            if (completeCallback != null)
            {
                completeCallback();
            }
        }

        public BitmapImage GetBitmapImage(Uri imageUri)
        {
            if (imageUri == null)
            {
                return null;
            }

            lock (this.cache)
            {
                BitmapImage image;
                if (this.cache.TryGetValue(imageUri, out image))
                {
                    return image;
                }

                try
                {
                    image = new BitmapImage();
                    image.BeginInit();
                    image.UriSource = imageUri;
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.EndInit();
                    image.Freeze();
                    this.cache.Add(imageUri, image);
                    return image;
                }
                catch (Exception ex)
                {
                    Logger.Error(string.Format("Не удалось загрузить изображение {0}", imageUri), ex);
                    return null;
                }
            }
        }

        public ImageBrush GetImage(Uri imageUri, Stretch stretch = Stretch.Uniform, AlignmentY alignment = AlignmentY.Top)
        {
            return CreateBrush(this.GetBitmapImage(imageUri) ?? this.NoImageBitmap, stretch, alignment);
        }

        private static ImageBrush CreateBrush(ImageSource image, Stretch stretch, AlignmentY alignment)
        {
            var brush = new ImageBrush(image) { Stretch = stretch, AlignmentY = alignment };
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// One transparent pixel.
        /// </summary>
        private static BitmapImage CreateBlankBitmap()
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(BitmapSource.Create(1, 1, 96, 96, PixelFormats.Bgra32, null, new byte[4], 4)));
            var stream = new MemoryStream();
            encoder.Save(stream);
            stream.Position = 0;

            var image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = stream;
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            image.Freeze();
            return image;
        }
    }
}
