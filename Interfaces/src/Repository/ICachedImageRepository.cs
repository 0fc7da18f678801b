/*
 * WPF image cache: clearing, filling and integrity checking, bitmaps or brushes for a Uri, and
 * no-image placeholders.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Interfaces.Repository
{
    public interface ICachedImageRepository
    {
        void ClearCache();

        /// <summary>
        /// completeCallback is optional and defaults to null.
        /// </summary>
        void CacheAndValidateIntergity(Action completeCallback = null);
        Brush NoImageBrush { get;}
        BitmapImage NoImageBitmap { get; }
        BitmapImage GetBitmapImage(Uri imageUri);
        /// <summary>
        /// Defaults to uniform stretch aligned to the top.
        /// </summary>
        ImageBrush GetImage(Uri imageUri, Stretch stretch = Stretch.Uniform, AlignmentY alignment = AlignmentY.Top);
    }
}
