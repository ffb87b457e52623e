/*
 * Shows the latest result from a list of MADRS results on a sub page whose view tree is built in
 * code. InitializeComponent creates every element and stores the ones the constructor writes to in
 * fields, so it has to run first. The constructor then uses the last list item for the score text,
 * the dot on the severity bar, the highlighted severity label, the explanation and fine print, and
 * the suicide alert. It passes the whole list to one graph view model that is shared by the
 * progress section and the plot. The close, help and helplines handlers go through the parent
 * container or the exit warning, and closing may first present a promoter score page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FFImageLoading.Svg.Forms;
using ElraVo.Localization;
using ElraVo.Models;
using ElraVo.SubPages.NetPromoterScore;
using ElraVo.Utils;
using ElraVo.ViewModels;
using ElraVo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages.Madrs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MadrsResultSubPage : BaseSubPage
    {
        /// <summary>
        /// This is set only in the constructor, where a null argument becomes false; with false,
        /// the close button just dismisses this page.
        /// </summary>
        private bool shouldAskForPromoterScore;
        /// <summary>
        /// Starts as an empty list so the field is never null when the constructor gets a null
        /// list.
        /// </summary>
        private IList<MadrsResultModel> madrsResults = new List<MadrsResultModel>();
        /// <summary>
        /// The last list item replaces this when a list is given; after the constructor nothing
        /// reads it again.
        /// </summary>
        private MadrsResultModel lastMardsResult = new MadrsResultModel();

        /// <summary>
        /// Each of these element fields stays null until InitializeComponent assigns it, so any
        /// code that reads them has to run after that call.
        /// </summary>
        private Label MadrsScore;
        private Frame MadrsDot;
        private Label MadrsMinimalLabel;
        private Label MadrsMildLabel;
        private Label MadrsModerateLabel;
        private Label MadrsSevereLabel;
        private Label SeverityExplanationLabel;
        private Label SeverityFinePrintLabel;
        private StackLayout TreatmentProgressSection;
        private MadrsPlot MadrsPlot;
        private Frame SuicidalThoughtsAlertBox;

        /// <summary>
        /// A null list leaves the score, dot, explanation and graph unset and keeps the suicide
        /// alert at its XAML default.
        /// </summary>
        public MadrsResultSubPage(IList<MadrsResultModel> madrsResults, bool? shouldAskForPromoterScore)
        {
            // Must come before the result is shown, because it creates the labels, dot, plot and
            // alert box that the lines below write to.
            InitializeComponent();
            
            AllowNativeBackButton = false;
            ShowToolbarMenuButton = false;
            ShowToolbarStimulationButton = false;
            UseLightToolbarButtons = true;
            // Uses the same resource as the dark top half of the page, so the toolbar blends into
            // it.
            ToolbarColor = (Color)Application.Current.Resources["MadrsScreenDarkColor"];
            ToolbarTextStyle = (Style)Application.Current.Resources["ToolbarTitleLabelLight"];

            this.shouldAskForPromoterScore = shouldAskForPromoterScore ?? false;
            
            if (madrsResults != null)
            {
                this.madrsResults = madrsResults;
                // With an empty list this gives null and the next lines throw; callers are
                // expected to pass at least one result.
                lastMardsResult = madrsResults.LastOrDefault();
                
                MadrsScore.Text = lastMardsResult.TotalScore.ToString();
                ShowMadrsDot(lastMardsResult.TotalScore);
                HighlightMadrsSeverity(lastMardsResult.Severity);
                ShowSeverityExplanation(lastMardsResult);

                // The graph model takes the full history, not only the latest result, and both the
                // section and the plot share the one instance.
                MadrsGraphViewModel pageModel = new MadrsGraphViewModel(madrsResults, this.ParentContainer);
                TreatmentProgressSection.BindingContext = pageModel;
                MadrsPlot.BindingContext = pageModel;

                SuicidalThoughtsAlertBox.IsVisible = lastMardsResult.HasSuicidalRisk;
            }
        }

        private void ShowMadrsDot(int totalScore)
        {
            // Dividing by 54 maps the score onto the 0..1 proportional X of the gradient; e.g. 27
            // gives 0.5. A score above 54 would push the dot past the right edge.
            double xPositionOnColorGradient = totalScore / 54d;
            // The bounds are read back before writing, so only X changes; the Y of -6 and the 20
            // by 20 size set in InitializeComponent are kept.
            Rectangle dotPosition = AbsoluteLayout.GetLayoutBounds(MadrsDot);
            dotPosition.X = xPositionOnColorGradient;
            AbsoluteLayout.SetLayoutBounds(MadrsDot, dotPosition);
        }

        /// <summary>
        /// Raises exactly one label from its starting opacity of 0.6 to 1, and the other three keep
        /// 0.6.
        /// </summary>
        private void HighlightMadrsSeverity(MadrsResultModel.MadrsSeverity severity)
        {
            switch (severity)
            {
                case MadrsResultModel.MadrsSeverity.Minimal: MadrsMinimalLabel.Opacity = 1; break;
                case MadrsResultModel.MadrsSeverity.Mild: MadrsMildLabel.Opacity = 1; break;
                case MadrsResultModel.MadrsSeverity.Moderate: MadrsModerateLabel.Opacity = 1; break;
                // Any severity other than the three named ones highlights the severe label, so an
                // unexpected value still shows a band.
                default: MadrsSevereLabel.Opacity = 1; break;
            }
        }

        private void ShowSeverityExplanation(MadrsResultModel madrsResult)
        {
            // The severe text is made of two parts joined by two newlines, which leaves one blank
            // line between them.
            SeverityExplanationLabel.Text = madrsResult.Severity switch
            {
                MadrsResultModel.MadrsSeverity.Minimal => Lang.MadrsResultScreen_SeverityExplanationMinimal,
                MadrsResultModel.MadrsSeverity.Mild => Lang.MadrsResultScreen_SeverityExplanationMild,
                MadrsResultModel.MadrsSeverity.Moderate => Lang.MadrsResultScreen_SeverityExplanationModerate,
                _ => Lang.MadrsResultScreen_SeverityExplanationSevere1 + Environment.NewLine +
                     Environment.NewLine + Lang.MadrsResultScreen_SeverityExplanationSevere2
            };
            
            // Suicidal risk takes precedence over severity for the fine print, even when the score
            // itself is minimal.
            if (madrsResult.HasSuicidalRisk)
                SeverityFinePrintLabel.Text = Lang.MadrsResultScreen_SeverityFinePrintSuicidal;
            else if (madrsResult.Severity == MadrsResultModel.MadrsSeverity.Severe)
                SeverityFinePrintLabel.Text = Lang.MadrsResultScreen_SeverityFinePrintSevere;
            else
                SeverityFinePrintLabel.Text = Lang.MadrsResultScreen_SeverityFinePrintNormal;
        }
        
        /// <summary>
        /// The two awaits run in order, so the result pages are removed only after the promoter
        /// score page has been presented.
        /// </summary>
        private async void CloseButton_Clicked(object sender, EventArgs e)
        {
            // Without a container there is nowhere to navigate, so the tap is ignored.
            if (ParentContainer == null)
            { 
                return;
            }

            if (shouldAskForPromoterScore)
            {
                // The promoter score page is presented first so that dismissing the result pages
                // underneath happens out of sight, with no transition.
                await ParentContainer.PresentSubPage(new NetPromoterScoreSubPage(), 
                    SubPageTransition.SlideHorizontal);

                // navigate "up" to remove Madrs results and treatment progress
                await ParentContainer.DismissPageTypes(new []{ typeof(MadrsResultSubPage) }, SubPageTransition.None);
            }
            else
            {
                ParentContainer?.DismissCurrentSubPage(SubPageTransition.SlideHorizontal);
            }
        }

        private async void HelpButton_Clicked(object sender, EventArgs e)
        {
            if (ParentContainer == null)
            {
                return;
            }
            
            // Unlike closing, which slides horizontally, the help popup slides in vertically.
            await ParentContainer.PresentSubPage(new MadrsHelpPopup(), SubPageTransition.SlideVertical);
        }

        private async void HelplinesLabel_Tapped(object sender, EventArgs e)
        {
            // Opening the helplines goes through the exit warning because it leaves the app for
            // the browser.
            await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(Lang.HelplinesUrl), false, true);
        }

        /// <summary>
        /// Two equal star rows hold a dark frame on top and a white frame below, and a scroll view
        /// spans both rows; on Android the scroll view is input transparent. The dot's layout flags
        /// make only X proportional, so X is a fraction of the bar width while Y and size stay in
        /// device units. It starts at 0.3 until ShowMadrsDot moves it. The four bar segments and
        /// the severity labels share columns sized 0.24, 0.13, 0.28 and 0.35 star. The progress
        /// section starts with an empty graph model that the constructor replaces.
        /// </summary>
        private void InitializeComponent()
        {
            BackgroundColor = Color.White;

            var rootGrid = new Grid();
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var topBackground = new Frame
            {
                CornerRadius = 0,
                HasShadow = false,
                BackgroundColor = GetResource<Color>("MadrsScreenDarkColor")
            };
            Grid.SetRow(topBackground, 0);
            rootGrid.Children.Add(topBackground);

            var bottomBackground = new Frame
            {
                CornerRadius = 0,
                HasShadow = false,
                BackgroundColor = Color.White
            };
            Grid.SetRow(bottomBackground, 1);
            rootGrid.Children.Add(bottomBackground);

            var scrollView = new ScrollView
            {
                InputTransparent = Device.RuntimePlatform == Device.Android
            };
            Grid.SetRow(scrollView, 0);
            Grid.SetRowSpan(scrollView, 2);

            var contentStack = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = GetResource<Color>("MadrsScreenDarkColor")
            };

            // Header with subtitle and help button
            var headerStack = new StackLayout
            {
                BackgroundColor = GetResource<Color>("MadrsScreenDarkColor"),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(15, 30, 15, 0),
                Spacing = 0
            };

            var subtitleLabel = new Label
            {
                Text = Translate("MadrsResultScreen_Subtitle"),
                Style = GetResource<Style>("SubtitleLabelLightTransparent"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            headerStack.Children.Add(subtitleLabel);

            var helpButtonFrame = new Frame
            {
                HeightRequest = 30,
                WidthRequest = 30,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                BackgroundColor = GetResource<Color>("MadrsScreenDarkColor"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                HasShadow = false
            };
            var helpTap = new TapGestureRecognizer();
            helpTap.Tapped += HelpButton_Clicked;
            helpButtonFrame.GestureRecognizers.Add(helpTap);
            helpButtonFrame.Content = new SvgCachedImage
            {
                HeightRequest = 24,
                WidthRequest = 24,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Opacity = 0.3,
                Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://ElraVo.Resources.help_icon_white.svg"),
                DownsampleToViewSize = true
            };
            headerStack.Children.Add(helpButtonFrame);
            contentStack.Children.Add(headerStack);

            var headingLabel = new Label
            {
                Text = Translate("MadrsResultScreen_Heading"),
                Padding = new Thickness(15, 0, 15, 0),
                Style = GetResource<Style>("TitleBrandonLight"),
                HorizontalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Start
            };
            contentStack.Children.Add(headingLabel);

            // Score out of the maximum
            var scoreStack = new StackLayout
            {
                BackgroundColor = GetResource<Color>("MadrsScreenDarkColor"),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Padding = new Thickness(15, 12, 15, 0)
            };

            MadrsScore = new Label
            {
                FontSize = 66,
                Style = GetResource<Style>("SubtitleLabelLight"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                Padding = new Thickness(0, 0, 2, 0)
            };
            scoreStack.Children.Add(MadrsScore);

            var separatorLabel = new Label
            {
                Style = GetResource<Style>("SubtitleLabelLightTransparent"),
                FontSize = 66,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Padding = new Thickness(0, 0, 2, 0),
                Text = "/"
            };
            scoreStack.Children.Add(separatorLabel);

            var maxScoreLabel = new Label
            {
                Style = GetResource<Style>("SubtitleLabelLightTransparent"),
                FontSize = 66,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                Text = "54"
            };
            scoreStack.Children.Add(maxScoreLabel);
            contentStack.Children.Add(scoreStack);

            // Severity scale
            var severityGrid = new Grid
            {
                Padding = new Thickness(15, 0, 15, 0),
                Margin = new Thickness(0, 20, 0, 0),
                ColumnSpacing = 0,
                RowSpacing = 15,
                BackgroundColor = GetResource<Color>("MadrsScreenDarkColor")
            };
            AbsoluteLayout.SetLayoutFlags(severityGrid, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(severityGrid, new Rectangle(0, 0, 1, 1));
            severityGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.24, GridUnitType.Star) });
            severityGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.13, GridUnitType.Star) });
            severityGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.28, GridUnitType.Star) });
            severityGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.35, GridUnitType.Star) });
            severityGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(8) });
            severityGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var dotLayout = new AbsoluteLayout();
            Grid.SetRow(dotLayout, 0);
            Grid.SetColumn(dotLayout, 0);
            Grid.SetColumnSpan(dotLayout, 4);
            MadrsDot = new Frame
            {
                HasShadow = false,
                CornerRadius = 10,
                BackgroundColor = Color.White
            };
            AbsoluteLayout.SetLayoutFlags(MadrsDot, AbsoluteLayoutFlags.XProportional);
            AbsoluteLayout.SetLayoutBounds(MadrsDot, new Rectangle(0.3, -6, 20, 20));
            dotLayout.Children.Add(MadrsDot);
            severityGrid.Children.Add(dotLayout);

            for (var column = 0; column < 4; column++)
            {
                var segment = new Frame
                {
                    HasShadow = false,
                    CornerRadius = 4,
                    Opacity = 0.3,
                    BackgroundColor = Color.White
                };
                Grid.SetRow(segment, 0);
                Grid.SetColumn(segment, column);
                severityGrid.Children.Add(segment);
            }

            MadrsMinimalLabel = CreateSeverityLabel("MadrsResultScreen_Minimal", 0);
            severityGrid.Children.Add(MadrsMinimalLabel);
            MadrsMildLabel = CreateSeverityLabel("MadrsResultScreen_Mild", 1);
            severityGrid.Children.Add(MadrsMildLabel);
            MadrsModerateLabel = CreateSeverityLabel("MadrsResultScreen_Moderate", 2);
            severityGrid.Children.Add(MadrsModerateLabel);
            MadrsSevereLabel = CreateSeverityLabel("MadrsResultScreen_Severe", 3);
            severityGrid.Children.Add(MadrsSevereLabel);
            contentStack.Children.Add(severityGrid);

            var backgroundGrid = new Grid { BackgroundColor = Color.White };
            backgroundGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(48) });
            backgroundGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var backgroundImage = new SvgCachedImage
            {
                Aspect = Aspect.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                DownsampleToViewSize = true,
                Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://ElraVo.Resources.madrs_result_tongue_background.svg")
            };
            Grid.SetColumn(backgroundImage, 0);
            Grid.SetRow(backgroundImage, 0);
            backgroundGrid.Children.Add(backgroundImage);
            contentStack.Children.Add(backgroundGrid);

            // Lower white section
            var bodyStack = new StackLayout
            {
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(15, 30, 15, 0)
            };

            var severityHeadingLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(0, 0, 0, 5),
                Style = GetResource<Style>("TextLabelDarkBold"),
                FontSize = 20,
                Text = Translate("MadrsResultScreen_SeverityHeading")
            };
            bodyStack.Children.Add(severityHeadingLabel);

            SeverityExplanationLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(0, 0, 0, 20),
                Style = GetResource<Style>("TextLabelDark"),
                FontSize = 20
            };
            bodyStack.Children.Add(SeverityExplanationLabel);

            SeverityFinePrintLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(0, 0, 0, 40),
                Style = GetResource<Style>("TextLabelTwilight"),
                FontSize = 16
            };
            bodyStack.Children.Add(SeverityFinePrintLabel);

            var progressGrid = new Grid { BackgroundColor = Color.White };
            progressGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            progressGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            TreatmentProgressSection = new StackLayout
            {
                Padding = new Thickness(0),
                BindingContext = new MadrsGraphViewModel()
            };
            Grid.SetRow(TreatmentProgressSection, 0);
            Grid.SetColumn(TreatmentProgressSection, 0);

            var treatmentProgressLabel = new Label
            {
                Text = Translate("ProfileSubPage_Treatment_progress"),
                Style = GetResource<Style>("TextLabelDarkBold"),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.End
            };
            TreatmentProgressSection.Children.Add(treatmentProgressLabel);

            var yearsShownLabel = new Label
            {
                Margin = new Thickness(0, -5, 0, 20),
                Style = GetResource<Style>("TextLabelDark"),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start
            };
            yearsShownLabel.SetBinding(Label.TextProperty, "YearsShown");
            TreatmentProgressSection.Children.Add(yearsShownLabel);

            MadrsPlot = new MadrsPlot();
            var plotFrame = new RoundedShadowFrame
            {
                CornerRadius = 10,
                Margin = new Thickness(0, 0, 0, 10),
                IsClippedToBounds = true,
                Padding = new Thickness(0),
                HeightRequest = 230,
                Content = MadrsPlot
            };
            TreatmentProgressSection.Children.Add(plotFrame);
            progressGrid.Children.Add(TreatmentProgressSection);

            var progressOverlay = new Frame
            {
                Padding = new Thickness(0),
                HasShadow = false,
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(progressOverlay, 0);
            Grid.SetColumn(progressOverlay, 0);
            progressGrid.Children.Add(progressOverlay);
            bodyStack.Children.Add(progressGrid);

            // Suicidal thoughts warning
            SuicidalThoughtsAlertBox = new Frame
            {
                Margin = new Thickness(0, 40, 0, 0),
                CornerRadius = 10,
                BackgroundColor = GetResource<Color>("MadrsScreenWarningColor"),
                HasShadow = false
            };
            var warningStack = new StackLayout();
            warningStack.Children.Add(new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(0, 0, 0, 10),
                Style = GetResource<Style>("TextLabelDark"),
                Text = Translate("MadrsResultScreen_SuicidalWarning1")
            });
            warningStack.Children.Add(new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(0, 0, 0, 10),
                Style = GetResource<Style>("TextLabelDark"),
                Text = Translate("MadrsResultScreen_SuicidalWarning2")
            });
            warningStack.Children.Add(new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(0),
                Style = GetResource<Style>("TextLabelDark"),
                Text = Translate("MadrsResultScreen_SuicidalWarning3")
            });
            SuicidalThoughtsAlertBox.Content = warningStack;
            bodyStack.Children.Add(SuicidalThoughtsAlertBox);

            // Helplines
            bodyStack.Children.Add(new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(0, 30, 0, 5),
                Style = GetResource<Style>("TextLabelDarkBold"),
                FontSize = 20,
                Text = Translate("MadrsResultScreen_HelplinesHeading")
            });
            bodyStack.Children.Add(new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(0, 0, 0, 20),
                Style = GetResource<Style>("TextLabelDark"),
                FontSize = 20,
                Text = Translate("MadrsResultScreen_HelplinesSubHeading")
            });
            bodyStack.Children.Add(new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(0, 0, 0, 20),
                Style = GetResource<Style>("TextLabelTwilight"),
                Text = Translate("MadrsResultScreen_HelplinesDescription")
            });

            var helplinesLinkLabel = new Label
            {
                Margin = new Thickness(0, 0, 0, 90),
                HorizontalTextAlignment = TextAlignment.Start,
                TextDecorations = TextDecorations.Underline,
                Style = GetResource<Style>("TextLabelDarkBold"),
                Text = Translate("MadrsResultScreen_HelplinesLinkText")
            };
            var helplinesTap = new TapGestureRecognizer();
            helplinesTap.Tapped += HelplinesLabel_Tapped;
            helplinesLinkLabel.GestureRecognizers.Add(helplinesTap);
            bodyStack.Children.Add(helplinesLinkLabel);

            var closeButton = new LargeButton
            {
                Text = Translate("MadrsResultScreen_CloseButton"),
                Margin = new Thickness(0, 0, 0, 60),
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.Fill,
                IsExtraLarge = true,
                TextColor = GetResource<Color>("DefaultBackgroundColorLight")
            };
            closeButton.Clicked += CloseButton_Clicked;
            bodyStack.Children.Add(closeButton);

            contentStack.Children.Add(bodyStack);
            scrollView.Content = contentStack;
            rootGrid.Children.Add(scrollView);

            Content = rootGrid;
        }

        /// <summary>
        /// Each label sits in row 1, under the bar segment in row 0 of the same column.
        /// </summary>
        private static Label CreateSeverityLabel(string textKey, int column)
        {
            // Every severity label starts at 0.6 opacity, and HighlightMadrsSeverity later brings
            // one of them to full opacity.
            var label = new Label
            {
                Text = Translate(textKey),
                Style = GetResource<Style>("TextLabel"),
                Opacity = 0.6,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(label, 1);
            Grid.SetColumn(label, column);
            return label;
        }

        /// <summary>
        /// The extension is given no service provider, so it must resolve the key from Text alone.
        /// </summary>
        private static string Translate(string key) =>
            (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);

        /// <summary>
        /// The cast unboxes or converts to exactly T, so reading a resource as the wrong type, for
        /// example a Color as a Style, throws InvalidCastException.
        /// </summary>
        private static T GetResource<T>(string key) => (T)Application.Current.Resources[key];
    }
}
