/*
 * Shows the current message's response options as a horizontal row of tappable images, each 130
 * units tall. Setting the message rebuilds the row. The first tap on an image while input is
 * enabled reports that option as the selection and then disables every image. When an image
 * finishes loading, its width is recomputed from its original proportions, so it keeps its shape
 * at the fixed height.
 */
using ElraVo.Models;
using ElraVo.Views.Cells.Chat;
using FFImageLoading.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ElraVo.Views.ChatInputViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SingleImageChatInputView : BaseChatInputView
    {
        /// <summary>
        /// Serves both as each image's height and as the height this view asks for.
        /// </summary>
        const int ImageHeight = 130;

        bool enabled = true;
        public override bool IsInputEnabled
        {
            get => enabled;
            set
            {
                enabled = value;
                // The cast relies on OnMessageSet adding only CachedImage children to this layout.
                ImagesStackLayout.Children.ForEach(obj =>
                {
                    ((CachedImage)obj).IsEnabled = value;
                });
            }
        }

        public SingleImageChatInputView()
        {
            InitializeComponent();
        }

        protected override void OnMessageSet()
        {
            // Clearing first makes a new message replace the previous images instead of adding to
            // them.
            ImagesStackLayout.Children.Clear();

            if (Message?.Options != null && Message.Options.Count > 0)
            {
                foreach (MessageResponseOptionModel option in Message.Options)
                {
                    CachedImage imageView = new CachedImage
                    {
                        Source = option.Media?.Url,
                        HeightRequest = ImageHeight,
                        WidthRequest = ImageHeight,
                        BackgroundColor = Color.White,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.Start,
                        LoadingPlaceholder = "resource://ElraVo.Resources.image-loading.png",
                        ErrorPlaceholder = "resource://ElraVo.Resources.image-loading-error.png",
                        Aspect = Aspect.AspectFill
                    };
                    // Each image starts out square (130 by 130); the Success handler widens or
                    // narrows it once the real size is known.
                    imageView.Success += ImageView_Success;

                    TapGestureRecognizer recognizer = new TapGestureRecognizer();
                    recognizer.Tapped += (s, e) =>
                    {
                        // This check lets only the first tap send a selection, because the
                        // selection then disables input for all images.
                        if (IsInputEnabled)
                        {
                            NotifyOptionSelected(new MessageResponseOptionModel[] { option }, null);
                            IsInputEnabled = false;
                        }
                    };
                    imageView.GestureRecognizers.Add(recognizer);
                    ImagesStackLayout.Children.Add(imageView);
                }

                // Set only when options exist, so a message without options leaves the previous
                // NeededHeight unchanged.
                NeededHeight = ImageHeight;
            }
        }

        private void ImageView_Success(object sender, FFImageLoading.Forms.CachedImageEvents.SuccessEventArgs e)
        {
            // The width change is posted to the main thread because it alters the layout.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (sender is CachedImage cachedImage)
                {
                    int height = e.ImageInformation.OriginalHeight;
                    // For example, an image 400 wide and 200 high gives an aspect of 2.0 and a
                    // width of 260.
                    double aspect = (double)e.ImageInformation.OriginalWidth / height;
                    cachedImage.WidthRequest = aspect * ImageHeight;
                }
            });
        }
    }
}
