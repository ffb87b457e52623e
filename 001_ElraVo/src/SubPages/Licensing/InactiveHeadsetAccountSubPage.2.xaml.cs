using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using ElraVo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages.Licensing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InactiveHeadsetAccountSubPage : ActivateHeadsetBaseSubPage
    {
        /// <summary>
        /// Built in code by InitializeComponent; the notice frames start hidden and are shown by
        /// handlers in the base page or elsewhere.
        /// </summary>
        private Xamarin.Forms.ScrollView ScrollView;
        private Frame InvalidLicenseFrame;
        private Frame ActivationCodeAlreadyUsedFrame;
        private Frame ActivationCodeResentFrame;
        private Label EmailResentToLabel;
        private TextInputWithoutLineOnAndroid ActivationCodeEntry;
        private LargeButton SendButton;
        private CollapsibleView FindMyCodeView;
        private Frame HeadsetInfoFrame;
        private CachedImage HeadsetInfoImage;

        public InactiveHeadsetAccountSubPage()
        {
            InitializeComponent();

            BackgroundColor = Color.White;
        }

        private static object GetResource(string key)
        {
            return Application.Current.Resources[key];
        }

        private static Style GetStyle(string key)
        {
            return (Style)GetResource(key);
        }

        private static Color GetColor(string key)
        {
            return (Color)GetResource(key);
        }

        private static string Translate(string key)
        {
            // Calls the markup extension directly with a null service provider to get the
            // translated string outside XAML.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private static ImageSource ResourceImage(string uri)
        {
            return (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(uri);
        }

        /// <summary>
        /// Notices are created hidden (IsVisible false) and share margins, padding and corner
        /// radius.
        /// </summary>
        private static Frame CreateNoticeFrame(string backgroundKey, View content)
        {
            return new Frame
            {
                Margin = new Thickness(20, 30, 20, 0),
                IsVisible = false,
                Padding = new Thickness(20),
                HasShadow = false,
                CornerRadius = 12,
                BackgroundColor = GetColor(backgroundKey),
                Content = content
            };
        }

        /// <summary>
        /// Two star rows split the screen into a white top and a dark bottom behind the scroll
        /// view, which spans both rows, so overscrolling at either end shows the matching colour.
        /// </summary>
        private void InitializeComponent()
        {
            BackgroundColor = Color.White;

            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var topBackground = new Frame
            {
                CornerRadius = 0,
                HasShadow = false,
                BackgroundColor = Color.White
            };
            Grid.SetRow(topBackground, 0);
            grid.Children.Add(topBackground);

            var bottomBackground = new Frame
            {
                CornerRadius = 0,
                HasShadow = false,
                BackgroundColor = GetColor("DefaultBackgroundColorDark")
            };
            Grid.SetRow(bottomBackground, 1);
            grid.Children.Add(bottomBackground);

            // Notices
            InvalidLicenseFrame = CreateNoticeFrame("ErrorFrameBackground", new Label
            {
                Margin = new Thickness(0),
                Text = Translate("ActivateHeadsetPage_InvalidCode"),
                Style = GetStyle("TextLabelBlack")
            });

            ActivationCodeAlreadyUsedFrame = CreateNoticeFrame("ErrorFrameBackground", new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    new Label
                    {
                        Margin = new Thickness(0),
                        Text = Translate("ActivateHeadsetPage_CodeAlreadyUsed1"),
                        Style = GetStyle("TextLabelBlack")
                    },
                    new Label
                    {
                        Margin = new Thickness(0, 15, 0, 0),
                        Text = Translate("ActivateHeadsetPage_CodeAlreadyUsed2"),
                        Style = GetStyle("TextLabelBlack")
                    },
                    new Label
                    {
                        Margin = new Thickness(0, 15, 0, 0),
                        Text = Translate("ActivateHeadsetPage_CodeAlreadyUsed3"),
                        Style = GetStyle("TextLabelBlack")
                    }
                }
            });

            EmailResentToLabel = new Label
            {
                Margin = new Thickness(0),
                Style = GetStyle("TextLabelBlack")
            };

            ActivationCodeResentFrame = CreateNoticeFrame("InfoFrameBackground", new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    EmailResentToLabel,
                    new Label
                    {
                        Margin = new Thickness(0, 15, 0, 0),
                        Text = Translate("ActivateHeadsetPage_CheckSpam"),
                        Style = GetStyle("TextLabelBlack")
                    }
                }
            });

            // Headset picture
            var headsetImage = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(0),
                Source = ResourceImage("resource://ElraVo.Resources.headset.png")
            };
            AbsoluteLayout.SetLayoutBounds(headsetImage, new Rectangle(0.5, 0, 0.95, 0.95));
            AbsoluteLayout.SetLayoutFlags(headsetImage, AbsoluteLayoutFlags.All);

            var badgeImage = new SvgCachedImage
            {
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(0),
                Source = ResourceImage("resource://ElraVo.Resources.ce_badge.svg")
            };
            AbsoluteLayout.SetLayoutBounds(badgeImage, new Rectangle(0.72, -0.2, 0.4, 0.4));
            AbsoluteLayout.SetLayoutFlags(badgeImage, AbsoluteLayoutFlags.All);

            var imageLayout = new AbsoluteLayout { Margin = new Thickness(0) };
            imageLayout.Children.Add(headsetImage);
            imageLayout.Children.Add(badgeImage);

            var imageFrame = new Frame
            {
                Margin = new Thickness(20, 30, 20, 0),
                HeightRequest = 90,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0),
                HasShadow = false,
                Content = imageLayout
            };

            // Activation code input
            ActivationCodeEntry = new TextInputWithoutLineOnAndroid
            {
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Fill,
                AutomationId = "ActivationCodeEntry",
                Style = GetStyle("Entry"),
                Placeholder = Translate("ActivateHeadsetPage_CodePlaceholder")
            };
            ActivationCodeEntry.TextChanged += ActivationCodeEntry_TextChanged;
            ActivationCodeEntry.Completed += ActivationCodeEntry_Completed;
            ActivationCodeEntry.TextTransform = TextTransform.Uppercase;
            ActivationCodeEntry.ReturnType = ReturnType.Go;

            var entryFrame = new Frame
            {
                Margin = new Thickness(20, 30, 20, 0),
                Padding = new Thickness(0),
                HasShadow = false,
                HeightRequest = 50,
                CornerRadius = 8,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderColor = GetColor("InputLines"),
                Content = ActivationCodeEntry
            };

            SendButton = new LargeButton
            {
                Margin = new Thickness(20, 15, 20, 0),
                Text = Translate("ActivateHeadsetPage_SendButton"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsExtraLarge = true
            };
            SendButton.Clicked += SendButton_Clicked;

            // Find my code
            var resendCodeTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            resendCodeTap.Tapped += ResendCodeButton_Clicked;

            var resendCodeLabel = new Label
            {
                Margin = new Thickness(0, 25, 0, 0),
                Text = Translate("ActivateHeadsetPage_ResendCodeButton"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextDecorations = TextDecorations.Underline,
                Style = GetStyle("BoldTextLabelLarge"),
                TextColor = GetColor("FlowGreenDarkColor")
            };
            resendCodeLabel.GestureRecognizers.Add(resendCodeTap);

            var findMyCodeBody = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    new Label
                    {
                        Margin = new Thickness(0, 15, 0, 0),
                        Text = Translate("ActivateHeadsetPage_FlowWebsite"),
                        Style = GetStyle("TitleLabelBlack"),
                        HorizontalTextAlignment = TextAlignment.Start
                    },
                    new Label
                    {
                        Margin = new Thickness(0),
                        Text = Translate("ActivateHeadsetPage_FindMyCodeDescription"),
                        Style = GetStyle("TextLabelBlack"),
                        HorizontalTextAlignment = TextAlignment.Start
                    },
                    resendCodeLabel,
                    new Label
                    {
                        Margin = new Thickness(0, 25, 0, 0),
                        Text = Translate("ActivateHeadsetPage_PhysicalShops"),
                        Style = GetStyle("TitleLabelBlack"),
                        HorizontalTextAlignment = TextAlignment.Start
                    },
                    new Label
                    {
                        Margin = new Thickness(0),
                        Text = Translate("ActivateHeadsetPage_FindMyCardDescription"),
                        Style = GetStyle("TextLabelBlack"),
                        HorizontalTextAlignment = TextAlignment.Start
                    },
                    new Frame
                    {
                        Margin = new Thickness(0, 25, 0, 0),
                        HeightRequest = 1,
                        Padding = new Thickness(0),
                        HasShadow = false,
                        BackgroundColor = GetColor("DividerLine")
                    },
                    new Frame
                    {
                        Margin = new Thickness(0, 25, 0, 0),
                        BackgroundColor = GetColor("GreyFrameBackground"),
                        HasShadow = false,
                        Padding = new Thickness(0),
                        CornerRadius = 12,
                        Content = new StackLayout
                        {
                            Margin = new Thickness(0),
                            Padding = new Thickness(20),
                            Spacing = 0,
                            Children =
                            {
                                new Label
                                {
                                    Text = Translate("ActivateHeadsetPage_TroubleCodeHeading"),
                                    Style = GetStyle("TitleLabelBlack")
                                },
                                new Label
                                {
                                    Text = Translate("ActivateHeadsetPage_ContactSupport"),
                                    Style = GetStyle("TextLabelBlack"),
                                    HorizontalTextAlignment = TextAlignment.Start
                                }
                            }
                        }
                    }
                }
            };

            FindMyCodeView = new CollapsibleView
            {
                Margin = new Thickness(20, 20, 20, 0),
                Heading = Translate("ActivateHeadsetPage_FindMyCodeHeading")
            };
            FindMyCodeView.Body = findMyCodeBody;

            var mainLayout = new StackLayout
            {
                Margin = new Thickness(0, 20, 0, 0),
                Children =
                {
                    InvalidLicenseFrame,
                    ActivationCodeAlreadyUsedFrame,
                    ActivationCodeResentFrame,
                    imageFrame,
                    new Label
                    {
                        Margin = new Thickness(20, 15, 20, 0),
                        Text = Translate("InactiveHeadsetAccountPage_Title"),
                        Style = GetStyle("LargeTitleLabelBlack"),
                        HorizontalTextAlignment = TextAlignment.Center
                    },
                    new Label
                    {
                        Margin = new Thickness(20, 15, 20, 0),
                        Text = Translate("InactiveHeadsetAccountPage_Description"),
                        Style = GetStyle("TextLabelDark"),
                        HorizontalTextAlignment = TextAlignment.Center
                    },
                    entryFrame,
                    SendButton,
                    FindMyCodeView
                }
            };

            var mainFrame = new Frame
            {
                Padding = new Thickness(0, 0, 0, 20),
                HasShadow = false,
                BackgroundColor = Color.White,
                Content = mainLayout
            };

            // Headset advert
            var readMoreTap = new TapGestureRecognizer();
            readMoreTap.Tapped += ReadMoreLabel_Tapped;

            var readMoreLabel = new Label
            {
                Margin = new Thickness(0, 10, 0, 0),
                Text = Translate("InactiveHeadsetAccountPage_HeadsetAdReadMore"),
                Style = GetStyle("TextLabelBlackBold"),
                TextColor = GetColor("FlowGreenDarkColor")
            };
            readMoreLabel.GestureRecognizers.Add(readMoreTap);

            HeadsetInfoImage = new CachedImage
            {
                Margin = new Thickness(0, -75, -100, -75),
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 240,
                Aspect = Aspect.AspectFit,
                Source = ResourceImage("resource://ElraVo.Resources.get_the_headset_2_masked.png")
            };

            HeadsetInfoFrame = new Frame
            {
                Margin = new Thickness(20, 0, 20, 0),
                Padding = new Thickness(0),
                HasShadow = false,
                IsClippedToBounds = true,
                CornerRadius = 12,
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            Padding = new Thickness(20, 20, 0, 20),
                            Children =
                            {
                                new Label
                                {
                                    Text = Translate("InactiveHeadsetAccountPage_HeadsetAdTitle"),
                                    Style = GetStyle("TextLabelBlackBold")
                                },
                                new Label
                                {
                                    Text = Translate("InactiveHeadsetAccountPage_HeadsetAdDescription"),
                                    Style = GetStyle("TextLabelBlack")
                                },
                                readMoreLabel
                            }
                        },
                        HeadsetInfoImage
                    }
                }
            };

            var advertFrame = new Frame
            {
                Padding = new Thickness(0, 15, 0, 50),
                HasShadow = false,
                BackgroundColor = GetColor("DefaultBackgroundColorDark"),
                Content = HeadsetInfoFrame
            };

            ScrollView = new Xamarin.Forms.ScrollView
            {
                Content = new StackLayout
                {
                    Margin = new Thickness(0),
                    Children =
                    {
                        mainFrame,
                        advertFrame
                    }
                }
            };
            Grid.SetRow(ScrollView, 0);
            Grid.SetRowSpan(ScrollView, 2);
            grid.Children.Add(ScrollView);

            Content = grid;
        }
    }
}
