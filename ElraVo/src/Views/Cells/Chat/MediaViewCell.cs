/*
 * Shows a chat message's image or video thumbnail in a rounded, shadowed bubble with a fixed
 * height and a width that follows the loaded image's aspect ratio. When the binding context
 * changes, the cell fills itself from a media message or media response view model, placing
 * messages at the start and responses at the end. The CachedImage is built in code and, on
 * Android, rebuilt on every rebinding. Its success and error events resize the container. A play
 * icon is overlaid for videos and hidden otherwise.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using ElraVo.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace ElraVo.Views.Cells.Chat
{
    /// <summary>
    /// A chat bubble view cell containing an image or video
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MediaViewCell : NoSelectListViewCell
    {
        const string LoadingPlaceholder = "resource://ElraVo.Resources.image-loading.png";
        const string ErrorPlaceholder = "resource://ElraVo.Resources.image-loading-error.png";

        /// <summary>
        /// Fixed container height in layout units, also used as the square starting width until the
        /// image's ratio is known.
        /// </summary>
        const int MaxHeight = 180;

        private SvgCachedImage playVideoIcon;
        private CachedImage imageView;
        private bool displayPlayIcon;
        /// <summary>
        /// The property only has a setter: true lazily creates or shows the icon, and false hides
        /// it without removing it.
        /// </summary>
        private bool DisplayPlayIcon
        {
            set
            {
                displayPlayIcon = value;

                if (displayPlayIcon)
                {
                    AddPlayIcon();

                    return;
                }

                RemovePlayIcon();
            }
        }

        public MediaViewCell()
        {
            InitializeComponent();

            InitImageView();

            PaddingFrame.Padding = ChatBubbleViewContainer.BubblePadding;
            RoundingFrame.CornerRadius = 8f;

            this.ShadowFrame.CornerRadius = 8f;
        }

        /// <inheritdoc />
        protected override void OnBindingContextChanged()
        {
            // On Android a recycled cell gets a new CachedImage with fresh event handlers rather
            // than reusing the one that showed the previous item.
            if (Device.RuntimePlatform == Device.Android)
            {
                RemoveImageView();
                InitImageView();
            }

            if (BindingContext is ChatMediaMessageViewModel messageViewModel)
            {
                this.SetupContent(messageViewModel);

                this.ShadowFrame.HorizontalOptions = Xamarin.Forms.LayoutOptions.Start;
            }
            else if (BindingContext is ChatMediaResponseViewModel responseViewModel)
            {
                this.SetupContent(responseViewModel);

                this.ShadowFrame.HorizontalOptions = Xamarin.Forms.LayoutOptions.EndAndExpand;
            }

            base.OnBindingContextChanged();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Setting a gif source to null and back makes the CachedImage load it again when the
            // cell reappears on iOS.
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (imageView?.Source is not null && imageView.Source.ToString().EndsWith(".gif"))
                {
                    var currentSource = this.imageView.Source;

                    imageView.Source = null;
                    imageView.Source = currentSource;
                }
            }
        }

        private void SetupContent(ChatMessageViewModel messageViewModel)
        {
            // With no Media the icon is hidden.
            this.DisplayPlayIcon = messageViewModel.Media?.IsVideo ?? false;

            // The container is reset to a MaxHeight square so a recycled cell drops the previous
            // image's width until the new image reports its size.
            this.ContainerLayout.HeightRequest = MaxHeight;
            this.ContainerLayout.WidthRequest = MaxHeight;

            // Null Media sets the source to null.
            if(this.imageView is not null)
                this.imageView.Source = messageViewModel.Media?.ThumbnailUrl;
        }

        private void InitImageView()
        {
            this.imageView = new CachedImage
            {
                FadeAnimationEnabled = true,
                FadeAnimationForCachedImages = false,
                FadeAnimationDuration = 200,
                Aspect = Aspect.AspectFill,
                LoadingPlaceholder = LoadingPlaceholder,
                ErrorPlaceholder = ErrorPlaceholder
            };

            this.imageView.Success += this.ImageView_Success;
            this.imageView.Error += this.ImageView_Error;

            // Proportional bounds (0, 0, 1, 1) make the image fill the whole container, and
            // AspectFill crops it to that shape.
            AbsoluteLayout.SetLayoutBounds(imageView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(imageView, Xamarin.Forms.AbsoluteLayoutFlags.All);

            this.ContainerLayout.Children.Add(imageView);
        }

        private void RemoveImageView()
        {
            if (this.imageView is not null)
            {
                this.imageView.Success -= this.ImageView_Success;
                this.imageView.Error -= this.ImageView_Error;

                this.ContainerLayout.Children.Remove(imageView);
                this.imageView = null;
            }
        }

        private void ImageView_Success(object sender, FFImageLoading.Forms.CachedImageEvents.SuccessEventArgs e)
        {
            Console.WriteLine($"{e.ImageInformation.CacheKey} was loaded");

            AdjustImageViewWidth(e.ImageInformation.CurrentHeight, e.ImageInformation.CurrentWidth);
        }

        private void ImageView_Error(object sender, FFImageLoading.Forms.CachedImageEvents.ErrorEventArgs e)
        {
            if (this.imageView is null)
                return;

            // On failure the error image becomes the source, and the width is derived from the
            // view's current size because no image size is available.
            this.imageView.Source = ErrorPlaceholder;

            AdjustImageViewWidth(this.imageView.Height, this.imageView.Width);
        }

        /// <summary>
        /// Example: a 320 wide by 240 high image gives a ratio of about 1.333, so the container
        /// width becomes 240 at the fixed height of 180.
        /// </summary>
        private void AdjustImageViewWidth(double imageHeight, double imageWidth)
        {
            // The layout change is marshalled onto the main thread, since it is driven by image
            // load events.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                var ratio = imageWidth / imageHeight;

                this.ContainerLayout.WidthRequest = ratio * MaxHeight;
            });
        }

        void AddPlayIcon()
        {
            if (playVideoIcon is null)
            {
                // The icon is created once per cell and reused afterwards.
                playVideoIcon = new SvgCachedImage
                {
                    Source = $"resource://ElraVo.Resources.play_movie_rounded.svg",
                };
                // The icon is centred by proportional position, while its 100 by 100 size stays
                // absolute.
                AbsoluteLayout.SetLayoutBounds(playVideoIcon, new Rectangle(0.5, 0.5, 100, 100));
                AbsoluteLayout.SetLayoutFlags(playVideoIcon, AbsoluteLayoutFlags.PositionProportional);
                this.ContainerLayout.Children.Add(playVideoIcon);
            }
            
            // On Android the image view is re-added after the icon, so without raising the icon
            // the image would cover it.
            this.ContainerLayout.RaiseChild(playVideoIcon);
            playVideoIcon.IsVisible = true;
        }

        /// <summary>
        /// Hide the play button icon
        /// </summary>
        void RemovePlayIcon()
        {
            if (playVideoIcon is not null)
                playVideoIcon.IsVisible = false;
        }
    }
}
