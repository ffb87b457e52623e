// Stand-in for FFImageLoading.Forms.CachedImage: loads its Source through ImageService and shows it in a Forms Image.
using System;
using System.IO;
using FFImageLoading.Work;
using SkiaSharp;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : ContentView
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(
            nameof(Source), typeof(ImageSource), typeof(CachedImage), null,
            propertyChanged: (bindable, oldValue, newValue) => ((CachedImage)bindable).Load((ImageSource)newValue));

        readonly Image image = new Image();

        public CachedImage()
        {
            Content = image;
        }

        public event EventHandler<CachedImageEvents.SuccessEventArgs> Success;

        public event EventHandler<CachedImageEvents.ErrorEventArgs> Error;

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        /// <summary>
        /// Only Source is bindable here; in FFImageLoading, Aspect, the placeholders and the
        /// options below are bindable properties too.
        /// </summary>
        public Aspect Aspect
        {
            get => image.Aspect;
            set => image.Aspect = value;
        }

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource LoadingPlaceholder { get; set; }

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource ErrorPlaceholder { get; set; }

        // Drawing options, kept only: the Forms Image draws the picture as it is.
        public bool DownsampleToViewSize { get; set; }

        public bool FadeAnimationEnabled { get; set; }

        public bool FadeAnimationForCachedImages { get; set; }

        public int FadeAnimationDuration { get; set; }

        async void Load(ImageSource source)
        {
            image.Source = source == null ? null : LoadingPlaceholder;
            if (source == null)
                return;

            byte[] data = null;
            Size size = default;
            try
            {
                data = await ((ImageService)ImageService.Instance).Load(source);
                size = ReadSize(data);
            }
            catch (Exception)
            {
                data = null;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                // A newer Source has started its own load.
                if (source != Source)
                    return;
                if (data == null)
                {
                    image.Source = ErrorPlaceholder;
                    Error?.Invoke(this, new CachedImageEvents.ErrorEventArgs());
                    return;
                }
                image.Source = ImageSource.FromStream(() => new MemoryStream(data));
                // Both sizes here are the decoded ones; FFImageLoading gives the current size
                // after any downsampling.
                Success?.Invoke(this, new CachedImageEvents.SuccessEventArgs(new ImageInformation
                {
                    CacheKey = source is UriImageSource uri ? uri.Uri.OriginalString : (source as FileImageSource)?.File ?? source.ToString(),
                    CurrentWidth = (int)size.Width,
                    CurrentHeight = (int)size.Height,
                    OriginalWidth = (int)size.Width,
                    OriginalHeight = (int)size.Height
                }));
            });
        }

        // The pixel size of a loaded image; an undecodable one counts as a failed load.
        protected virtual Size ReadSize(byte[] data)
        {
            using (var codec = SKCodec.Create(new SKMemoryStream(data)))
            {
                if (codec == null)
                    throw new InvalidDataException("Not an image");
                return new Size(codec.Info.Width, codec.Info.Height);
            }
        }
    }

    public static class CachedImageEvents
    {
        public class SuccessEventArgs : EventArgs
        {
            public SuccessEventArgs(ImageInformation imageInformation)
            {
                ImageInformation = imageInformation;
            }

            public ImageInformation ImageInformation { get; }
        }

        /// <summary>
        /// FFImageLoading's error arguments carry the exception that failed the load; these carry
        /// none, and Load drops the exception.
        /// </summary>
        public class ErrorEventArgs : EventArgs
        {
        }
    }
}
