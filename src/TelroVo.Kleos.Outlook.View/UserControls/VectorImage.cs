/*
 * Shows an embedded image from the icons assembly and recolours vector icons in place. Setting
 * ImagePath loads the picture through one of two static caches shared by all instances and keyed
 * by assembly name and path; a vector drawing is cached frozen and each instance paints its own
 * unfrozen clone, while a bitmap is shared as it is. DefaultColor repaints every filled geometry,
 * hovering swaps in MouseEnterColor and puts back the colour held before, and disabling either
 * lowers the opacity or paints the drawing dim gray, depending on DisabledMode.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Caching;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TelroVo.Kleos.Outlook.View.UserControls
{
    /// <summary>
    /// An image that loads its picture by name from the icons assembly: a ".xaml" path is a vector
    /// drawing (a DrawingImage) painted with <see cref="DefaultColor"/>, any other path a bitmap.
    /// </summary>
    internal class VectorImage : Image
    {
        /// <summary>
        /// When null, the drawing keeps its own fill brushes, since PaintSource ignores a null
        /// brush.
        /// </summary>
        public static readonly DependencyProperty DefaultColorProperty =
            DependencyProperty.Register("DefaultColor", typeof(Brush), typeof(VectorImage),
                new PropertyMetadata(null, OnDefaultColorChanged));

        /// <summary>
        /// When null, hovering changes nothing.
        /// </summary>
        public static readonly DependencyProperty MouseEnterColorProperty =
            DependencyProperty.Register("MouseEnterColor", typeof(Brush), typeof(VectorImage),
                new PropertyMetadata(null));

        public static readonly DependencyProperty DisabledModeProperty =
            DependencyProperty.Register("DisabledMode", typeof(ImageDisabledModeEnum), typeof(VectorImage),
                new PropertyMetadata(ImageDisabledModeEnum.Ghosted));

        /// <summary>
        /// Each change reloads the image; an empty or null path clears Source.
        /// </summary>
        public static readonly DependencyProperty ImagePathProperty =
            DependencyProperty.Register("ImagePath", typeof(string), typeof(VectorImage),
                new PropertyMetadata(null, OnImagePathChanged));

        private const double DisabledOpacity = 0.5;

        /// <summary>
        /// The opacity to restore when the image is enabled again, saved on disable; 1.0 until the
        /// first disable in ghosted mode.
        /// </summary>
        private double _enabledOpacity = 1.0;
        /// <summary>
        /// True only while the hover colour is in place, so a leave without a matching enter
        /// restores nothing.
        /// </summary>
        private bool _isMouseOver;
        /// <summary>
        /// DefaultColor as it was on enter; it is put back on leave, replacing any DefaultColor set
        /// while the pointer was over the image.
        /// </summary>
        private Brush _colorBeforeMouseEnter;

        static VectorImage()
        {
            // The setter is public; the name is part of every cache key, so images from different
            // assemblies never share an entry.
            IconsAssemblyName = "TelroVo.Kleos.Outlook.Icons";
            // Static, so each path is read from the assembly once for all instances, unless
            // loading failed or the cache has dropped the entry.
            VectorImageCache = new MemoryCache("VectorImageCache");
            RasterImageCache = new MemoryCache("RasterImageCache");
        }

        public VectorImage()
        {
            // Aligns the image to device pixels to keep icon edges sharp.
            SnapsToDevicePixels = true;
            IsEnabledChanged += VectorImage_IsEnabledChanged;
        }

        /// <summary>
        /// The assembly whose embedded resources hold the images, by name.
        /// </summary>
        public static string IconsAssemblyName { get; set; }

        private static MemoryCache VectorImageCache { get; set; }

        private static MemoryCache RasterImageCache { get; set; }

        public Brush DefaultColor
        {
            get { return (Brush)GetValue(DefaultColorProperty); }
            set { SetValue(DefaultColorProperty, value); }
        }

        public Brush MouseEnterColor
        {
            get { return (Brush)GetValue(MouseEnterColorProperty); }
            set { SetValue(MouseEnterColorProperty, value); }
        }

        public ImageDisabledModeEnum DisabledMode
        {
            get { return (ImageDisabledModeEnum)GetValue(DisabledModeProperty); }
            set { SetValue(DisabledModeProperty, value); }
        }

        public string ImagePath
        {
            get { return (string)GetValue(ImagePathProperty); }
            set { SetValue(ImagePathProperty, value); }
        }

        /// <summary>
        /// Any source other than a DrawingImage or a BitmapSource, null included, counts as Empty.
        /// </summary>
        public ImageSourceTypeEnum SourceType
        {
            get
            {
                if (Source is DrawingImage)
                {
                    return ImageSourceTypeEnum.Vector;
                }
                if (Source is BitmapSource)
                {
                    return ImageSourceTypeEnum.Bitmap;
                }
                return ImageSourceTypeEnum.Empty;
            }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // Without a hover colour the enter is ignored, and the matching leave is then ignored
            // too.
            if (MouseEnterColor != null)
            {
                _isMouseOver = true;
                _colorBeforeMouseEnter = DefaultColor;
                // Goes through OnDefaultColorChanged, which repaints the drawing.
                DefaultColor = MouseEnterColor;
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (_isMouseOver)
            {
                _isMouseOver = false;
                DefaultColor = _colorBeforeMouseEnter;
            }
        }

        /// <summary>
        /// Paints every geometry of <paramref name="image"/> with <paramref name="brush"/>, in place.
        /// </summary>
        private void OverrideImageBrush(DrawingImage image, Brush brush)
        {
            SetDrawingBrush(image.Drawing, brush);
        }

        /// <summary>
        /// Walks groups depth first and sets the fill of each GeometryDrawing; pens and drawings of
        /// other kinds keep their colours.
        /// </summary>
        private static void SetDrawingBrush(Drawing drawing, Brush brush)
        {
            var group = drawing as DrawingGroup;
            if (group != null)
            {
                foreach (Drawing child in group.Children)
                {
                    SetDrawingBrush(child, brush);
                }
                return;
            }

            var geometry = drawing as GeometryDrawing;
            if (geometry != null)
            {
                geometry.Brush = brush;
            }
        }

        private static void OnDefaultColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var vectorImage = (VectorImage)d;
            // While disabled in grayed mode the drawing stays dim gray; the new colour shows on
            // enable, when VectorImage_IsEnabledChanged paints DefaultColor.
            if (vectorImage.IsEnabled || vectorImage.DisabledMode != ImageDisabledModeEnum.Grayed)
            {
                vectorImage.PaintSource((Brush)e.NewValue);
            }
        }

        private static void OnImagePathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((VectorImage)d).LoadImage((string)e.NewValue);
        }

        private void VectorImage_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Ghosted mode changes only the opacity: an image at 0.8 drops to 0.5 when disabled
            // and returns to 0.8 when enabled again.
            if (DisabledMode == ImageDisabledModeEnum.Ghosted)
            {
                if (IsEnabled)
                {
                    Opacity = _enabledOpacity;
                }
                else
                {
                    _enabledOpacity = Opacity;
                    Opacity = DisabledOpacity;
                }
            }
            else
            {
                // Grayed mode repaints instead and leaves the opacity as it is.
                PaintSource(IsEnabled ? DefaultColor : Brushes.DimGray);
            }
        }

        private void PaintSource(Brush brush)
        {
            var image = Source as DrawingImage;
            if (image == null || brush == null)
            {
                return;
            }
            // A frozen drawing cannot be changed, so it is replaced by a modifiable clone before
            // painting; this covers a Source that was not loaded through ImagePath.
            if (image.IsFrozen)
            {
                image = image.Clone();
                Source = image;
            }
            OverrideImageBrush(image, brush);
        }

        private void LoadImage(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                Source = null;
                return;
            }

            // Example: with the default assembly name, the path "Icons/Close.xaml" gives the key
            // "TelroVo.Kleos.Outlook.Icons/Icons/Close.xaml".
            string key = IconsAssemblyName + "/" + path;
            // The extension, in any letter case, picks the loader: ".xaml" is parsed as XAML,
            // anything else is decoded as a bitmap.
            if (path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
            {
                var drawing = VectorImageCache.Get(key) as DrawingImage;
                if (drawing == null)
                {
                    // A missing resource, or XAML whose root is not a DrawingImage, gives null;
                    // that is not cached, so the next load tries again, and Source becomes null.
                    drawing = LoadResource(path, stream => XamlReader.Load(stream) as DrawingImage);
                    if (drawing != null)
                    {
                        // Frozen, the cached drawing can be shared by the UI threads; each image paints its own copy.
                        drawing.Freeze();
                        VectorImageCache.Set(key, drawing, ObjectCache.InfiniteAbsoluteExpiration);
                    }
                }

                // Each instance gets its own unfrozen copy, so painting it never changes the
                // cached drawing or any other image.
                Source = drawing?.Clone();
                // A newly loaded drawing is painted dim gray when it is disabled in grayed mode,
                // and with DefaultColor otherwise.
                if (!IsEnabled && DisabledMode == ImageDisabledModeEnum.Grayed)
                {
                    PaintSource(Brushes.DimGray);
                }
                else
                {
                    PaintSource(DefaultColor);
                }
            }
            else
            {
                var bitmap = RasterImageCache.Get(key) as BitmapSource;
                if (bitmap == null)
                {
                    bitmap = LoadResource(path, LoadBitmap);
                    if (bitmap != null)
                    {
                        // Bitmaps are frozen in LoadBitmap and never repainted, so a single
                        // instance is shared by every image that shows the path.
                        RasterImageCache.Set(key, bitmap, ObjectCache.InfiniteAbsoluteExpiration);
                    }
                }
                Source = bitmap;
            }
        }

        private static BitmapSource LoadBitmap(Stream stream)
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            // OnLoad reads the whole stream during EndInit; this is needed because LoadResource
            // disposes the stream as soon as this method returns.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.StreamSource = stream;
            bitmap.EndInit();
            bitmap.Freeze();
            return bitmap;
        }

        private static T LoadResource<T>(string path, Func<Stream, T> read) where T : class
        {
            // The assembly is looked up by name on each cache miss, and a name that cannot be
            // loaded makes Assembly.Load throw here.
            Assembly assembly = Assembly.Load(IconsAssemblyName);
            // The path must match the manifest resource name exactly; an unknown name gives a null
            // stream and so a null result.
            using (Stream stream = assembly.GetManifestResourceStream(path))
            {
                return stream == null ? null : read(stream);
            }
        }
    }
}
