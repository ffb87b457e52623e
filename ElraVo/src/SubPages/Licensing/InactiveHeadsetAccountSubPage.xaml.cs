/*
 * Shows an activation-code form for an account with no active headset license, with its whole
 * layout built in code rather than loaded from XAML. Submitting a code registers it through the
 * main API client behind a modal progress window, then reloads the cached license. When a loaded
 * license has a key, this page replaces itself with HeadsetAccountSubPage. Registration errors
 * either reveal one of three inline notice frames or show a dialog and dismiss back toward home.
 * The activationCompletion task is shared so that a license-load error alert waits until any
 * running activation has finished.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using ElraVo.Api;
using ElraVo.Api.V2;
using ElraVo.Localization;
using ElraVo.Pages;
using ElraVo.Utils;
using ElraVo.Views;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Acr.UserDialogs;
using ElraVo.SubPages.Headset;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LicenseException = ElraVo.Api.LicenseException;

namespace ElraVo.SubPages.Licensing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InactiveHeadsetAccountSubPage : ActivateHeadsetBaseSubPage
    {
        /// <summary>
        /// Completed in the constructor, so a license-load error with no activation running alerts
        /// at once; SendButton_Clicked swaps in a pending source and its finally block completes
        /// it.
        /// </summary>
        private TaskCompletionSource<bool> activationCompletion = new TaskCompletionSource<bool>();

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

        public override bool ShowActivationCodeResentInfo
        {
            get
            {
                return ActivationCodeResentFrame.IsVisible;
            }
            set
            {
                ActivationCodeResentFrame.IsVisible = value;
            }
        }

        public override string ActivationCodeResentToEmail
        {
            get
            {
                return EmailResentToLabel.Text;
            }
            set
            {
                // The setter stores the formatted localized sentence, so the getter returns that
                // whole sentence, not the raw email value passed in.
                EmailResentToLabel.Text = string.Format(Lang.ActivateHeadsetPage_EmailResent, value);
            }
        }

        public InactiveHeadsetAccountSubPage()
        {
            InitializeComponent();

            Title = Lang.Settings_HeadsetAccountHeader;
            ShowToolbarBackButton = true;
            // Stays disabled until the entry holds at least six characters, which
            // ActivationCodeEntry_TextChanged checks on each edit.
            SendButton.IsEnabled = false;

            FindMyCodeView.Expanding += FindMyCodeView_Expanding;

            // Completes the initial source so LicenseLoadError never blocks before the first
            // activation attempt.
            activationCompletion.TrySetResult(true);
        }

        public override void OnAppearing()
        {
            // The license is reloaded on every appearance, so returning to this page after a code
            // is registered elsewhere moves straight on to the account page.
            ReloadLicense();
        }

        private void ReloadLicense()
        {
            App.AppManager.UserManager.MainLicenseResponseCacher.LoadResponse(null, LicenseLoaded, LicenseLoadError);
        }

        /// <summary>
        /// Only a license with a key leads on; otherwise the page stays as it is.
        /// </summary>
        private async void LicenseLoaded(MainLicenseResponseModel responseModel, bool? isUpdated)
        {
            if (responseModel.License?.Key == null)
                return;
            if (ParentContainer == null)
                return;
            // The account page is presented without a transition and this page is then removed, so
            // going back from it skips this form.
            await ParentContainer.PresentSubPage(new HeadsetAccountSubPage(), SubPageTransition.None);
            ParentContainer.RemoveSubPage(this);
        }

        private async void LicenseLoadError(ApiClientException exception)
        {
            // Waits for SendButton_Clicked's finally block, so the error alert does not appear
            // while the progress window is still up.
            await activationCompletion.Task;
            await Alert.ShowFromException(exception);
            await DismissBackToHome();
        }

        private void ActivationCodeEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A six-character minimum, for example "AB12C" keeps the button disabled and "AB12CD"
            // enables it.
            SendButton.IsEnabled = ActivationCodeEntry.Text.Length >= 6;
        }

        private void ActivationCodeEntry_Completed(object sender, EventArgs e)
        {
            // Pressing the Go return key takes the same path as the button, but only once the
            // six-character minimum is met.
            if (ActivationCodeEntry.Text.Length >= 6)
                SendButton_Clicked(sender, e);
        }

        private async void SendButton_Clicked(object sender, EventArgs e)
        {
            // Created outside the try blocks so the finally block can dismiss it on every path.
            var connectionWindow = new HeadsetConnectionPage();

            try
            {
                try
                {
                    // A fresh pending source makes any license-load error raised during this
                    // attempt wait until the attempt ends.
                    activationCompletion = new TaskCompletionSource<bool>();

                    // Uppercased here so the code sent is uppercase whatever letter case is stored
                    // in the entry's Text.
                    var code = ActivationCodeEntry.Text.ToUpper();

                    // call api
                    var apiClient = App.AppManager.MainApiClient.RegisterLicenseOwner(code);

                    // show progress and push modal on top with confirmation button
                    connectionWindow.ShowProgressWithoutCancel(Localization.Lang.ConnectHeadset_VerifyingActivationCode);
                    // The API request is already running while the modal is pushed, so the two
                    // overlap.
                    await Navigation.PushModalAsync(connectionWindow);

                    // fake delay            
                    var delayTask = Task.Delay(2*1000);
                    // Keeps the progress visible for at least two seconds, for example a 0.5 s
                    // response still waits the full 2 s. If the request faults, the await rethrows
                    // once both tasks finish, and the exception reaches the catch blocks below.
                    await Task.WhenAll(apiClient, delayTask);

                    // get headset
                    ReloadLicense();

                    // we are done
                    connectionWindow.ShowDone(Lang.ConnectHeadset_Done);

                    // leave a moment for user to bask in the sunshine
                    await Task.Delay(2*1000);

                    // dismiss connection window
                    await connectionWindow.Dismiss();

                    // mark apiClient task as done
                    apiClient = null;
                }
                catch(LicenseException le)
                {
                    // A not-found code with attempts left shows only the invalid-code notice and
                    // hides the other two; with zero attempts left the lockout dialog is shown and
                    // the page leaves.
                    if (le.ErrorCode == "not-found" && le.ErrorMeta != null) {
                        if (le.ErrorMeta.NumAttemptsRemaining > 0) {
                            InvalidLicenseFrame.IsVisible = true;
                            ActivationCodeAlreadyUsedFrame.IsVisible = false;
                            ActivationCodeResentFrame.IsVisible = false;
                        } else {
                            // too many attempts
                            await ShowTooManyAttemptsError(Lang.ActivateHeadsetError_TitleInvalidCode, le.ErrorMeta.LocalAttemptsResetDatetime);
                            // go back to home -> activate headset button will display error
                            DismissBackToHome();
                        }
                    } else  if (le.ErrorCode == "user-not-allowed" && le.ErrorMeta != null) {
                            // too many failed attempts
                            await ShowTooManyAttemptsError(Lang.ActivateHeadsetError_TitleCantActivate, le.ErrorMeta.LocalAttemptsResetDatetime);
                            // go back to home -> activate headset button will display error
                            DismissBackToHome();
                    } else if (le.ErrorCode == "license-expired") {
                        // An expired license gets a plain dialog and the page then leaves.
                        await UserDialogs.Instance.AlertAsync(Lang.ActivateHeadsetError_LicenseExpired, Lang.ActivateHeadsetError_TitleCantActivate, Lang.Alert_close);
                        // go back to home -> activate headset button will display error
                        DismissBackToHome();
                    } else if (le.ErrorCode == "already-used") {
                        // An already-used code is reported inline, and the user can try another
                        // code.
                        ActivationCodeAlreadyUsedFrame.IsVisible = true;
                        InvalidLicenseFrame.IsVisible = false;
                        ActivationCodeResentFrame.IsVisible = false;
                    } else {
                        // other error
                        await Alert.ShowFromException(le);
                        // go back
                        DismissBackToHome();
                    }
                }
                catch(ApiClientException ae)
                {
                    // Other API errors close only the current sub-page instead of also dismissing
                    // the preparation pages.
                    await Alert.ShowFromException(ae);
                    // go back
                    (ParentContainer)?.DismissCurrentSubPage();
                }
            }
            finally
            {
                // dismiss connection window
                await connectionWindow.Dismiss();
                // mark activation as completed
                activationCompletion.TrySetResult(true);
            }
        }

        /// <summary>
        /// Hours are rounded up, for example a reset 90 minutes away gives TotalHours 1.5 and shows
        /// 2.
        /// </summary>
        private async Task ShowTooManyAttemptsError(string title, DateTimeOffset localAttemptsResetDatetime)
        {
            TimeSpan timeLeft = localAttemptsResetDatetime - DateTimeOffset.Now;
            int hoursLeft = (int)Math.Ceiling(timeLeft.TotalHours);
            string message = string.Format(Lang.ActivateHeadsetError_TooManyAttempts, hoursLeft) + Environment.NewLine + Environment.NewLine + Lang.ActivateHeadsetError_ContactSupport;
            await UserDialogs.Instance.AlertAsync(message, title, Lang.Alert_close);
        }

        /// <summary>
        /// Removes the two headset-preparation page types without animation first, so only the
        /// final dismissal of the current page is animated with the given transition.
        /// </summary>
        private async Task DismissBackToHome(SubPageTransition transition = SubPageTransition.SlideHorizontal)
        {
            SubPageContainer parentContainer = ParentContainer;
            if (parentContainer == null)
                return;

            await parentContainer.DismissPageTypes(new Type[]
            {
                typeof(PrepareHeadsetChatActivitySubPage),
                typeof(PrepareHeadsetSimpleSubPage)
            }, SubPageTransition.None);

            await parentContainer.DismissCurrentSubPage(transition);
        }

        private async void ResendCodeButton_Clicked(object sender, EventArgs e)
        {
            if (ParentContainer == null)
                return;
            // The resend page is given this page, whose resent-notice properties it can then set.
            await ParentContainer.PresentSubPage(new ResendActivationCodeSubPage(this), SubPageTransition.SlideHorizontal);
        }

        /// <summary>
        /// Scrolls in step with the expanding view, from the current offset to offset plus
        /// targetHeight over twice the expand time; for example, at Y 100 with height 300 and 250
        /// ms, it scrolls to 400 over 500 ms.
        /// </summary>
        private void FindMyCodeView_Expanding(Element obj, double targetHeight, uint animationTime)
        {
            double scrollStartX = ScrollView.ScrollX;
            double scrollStartY = ScrollView.ScrollY;
            Animation animation = new Animation(scrollY =>
            {
                ScrollView.ScrollToAsync(scrollStartX, scrollY, false);
            }, scrollStartY, scrollStartY + targetHeight);
            animation.Commit(this, "CollapsibleItemAnimation", length: animationTime * 2, easing: Easing.SinOut);
        }

        private async void ReadMoreLabel_Tapped(object sender, EventArgs e)
        {
            if (ParentContainer == null)
                return;
            // Tracking query parameters are appended to the localized product URL.
            string url = Lang.WebsiteProductUrl + "/?utm_source=flow_app&utm_medium=app&utm_campaign=App_InactiveHeadsetAccountPage";
            // Opening the browser is passed through the exit warning rather than called directly.
            await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(url));
        }

        private static object GetResource(string key)
        {
            return Application.Current.Resources[key];
        }

        private static Style GetStyle(string key)
        {
            // The cast assumes the resource under that key is a Style.
            return (Style)GetResource(key);
        }

        private static Color GetColor(string key)
        {
            return (Color)GetResource(key);
        }

        private static string Translate(string key)
        {
            // Resolves the text through the same markup extension that XAML uses, passing no
            // service provider.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private static ImageSource ResourceImage(string uri)
        {
            return (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(uri);
        }

        private static Frame CreateNoticeFrame(string backgroundKey, View content)
        {
            // Notice frames start hidden; the error handling and the resent-info property make
            // them visible.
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
        /// Builds a two-row grid whose white and dark frames form a split background, with one
        /// scroll view spanning both rows holding the form and the headset advert.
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
