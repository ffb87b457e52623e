/*
 * Collects a 0–10 rating and optional text feedback, then submits both. Tapping a number label
 * reads its score from ClassId. The tap removes the previous highlight, colours the tapped box,
 * shows its description label, enables the send button and fades in the feedback controls. Sending
 * starts the API call and shows a splash page, waiting for the call and at least two seconds
 * before dismissing both pages. The layout is built in code and each control is registered in a
 * name scope, so FindByName can resolve "Score{n}" and "Label{n}".
 */
using ElraVo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using ElraVo.Localization;
using System;
using System.Threading.Tasks;
using ElraVo.Api;

namespace ElraVo.SubPages.NetPromoterScore
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NetPromoterScoreSubPage : BaseSubPage
    {
        /// <summary>
        /// Minimum time in milliseconds that the splash page stays visible after sending.
        /// </summary>
        private const int DONE_SPLASH_PAGE_DURATION = 2000;
        private int score = 0;
        private string feedback => FeedbackTextInput.Text;

        /// <summary>
        /// -1 means nothing is selected yet, so the first tap always takes the highlight path.
        /// Clearing -1 resolves to Score0 through the lookup fallback, which is already
        /// unhighlighted.
        /// </summary>
        private int previousScore = -1;

        private Grid Grid;
        private BoxView Score0, Score1, Score2, Score3, Score4, Score5, Score6, Score7, Score8, Score9, Score10;
        private Label Label0, Label1, Label2, Label3, Label4, Label5, Label6, Label7, Label8, Label9, Label10;
        private Label FeedbackQuestion;
        private PlainTextEditor FeedbackTextInput;
        private Frame FeedbackInput;
        private LargeButton SendFeedbackButton;

        public NetPromoterScoreSubPage()
        {
            InitializeComponent();
            Title = Lang.NetPromoterScoreScreen_Toolbar;
            AllowNativeBackButton = false;
            ShowToolbarMenuButton = false;
            ShowToolbarStimulationButton = false;
            // Sending stays disabled until a score has been tapped.
            SendFeedbackButton.IsEnabled = false;
        }

        private async void Score_Tapped(object sender, EventArgs e)
        {
            // Only an Element carries the ClassId that holds the score.
            if (!(sender is Element))
            {
                return;
            }

            this.score = GetTappedScore(sender);

            // Tapping the selected number again leaves the highlight alone instead of clearing it.
            if (this.score != previousScore)
            {
                ClearPreviousScore(previousScore);
                previousScore = this.score;
                SetCurrentScore(this.score);
            }

            SendFeedbackButton.IsEnabled = true;

            // Both controls start at opacity 0, so they fade in only on the first tap.
            if (FeedbackQuestion.Opacity == 0 || FeedbackInput.Opacity == 0)
            {
                await Task.WhenAll(FeedbackQuestion.FadeTo(1, 300, Easing.CubicInOut), FeedbackInput.FadeTo(1, 300, Easing.CubicInOut));
            }
        }

        private void SetCurrentScore(int score)
        {
            var scoreBox = GetScoreBox(score);
            // The negative margin lets the box spill one unit over the neighbouring 1-unit divider
            // columns. ClearPreviousScore resets it to 0.
            scoreBox.Margin = -1;
            var backgroundColor = GetNetPromoterScoreBackgroundColor(score);

            scoreBox.BackgroundColor = backgroundColor;

            GetScoreLabel(score).Opacity = 1;
        }

        /// <summary>
        /// Maps scores to colour bands: for example 0 and 1 are very bad, 3 and 4 are medium bad, 7
        /// and 8 are good, and 9 or 10 are very good.
        /// </summary>
        private Color GetNetPromoterScoreBackgroundColor(int score)
        {
            var backgroundColor = Color.White;
            if (score <= 1)
                backgroundColor = (Color)Application.Current.Resources["NetPromoterScoreVeryBad"];
            else if (score == 2)
                backgroundColor = (Color)Application.Current.Resources["NetPromoterScoreBad"];
            else if (score <= 4)
                backgroundColor = (Color)Application.Current.Resources["NetPromoterScoreMediumBad"];
            else if (score == 5)
                backgroundColor = (Color)Application.Current.Resources["NetPromoterScoreNeutral"];
            else if (score == 6)
                backgroundColor = (Color)Application.Current.Resources["NetPromoterScoreMediumGood"];
            else if (score <= 8)
                backgroundColor = (Color)Application.Current.Resources["NetPromoterScoreGood"];
            else
                backgroundColor = (Color)Application.Current.Resources["NetPromoterScoreVeryGood"];
            return backgroundColor;
        }

        private void ClearPreviousScore(int previousScore)
        {
            var currentlySelectedBox = GetScoreBox(previousScore);

            currentlySelectedBox.BackgroundColor = Color.White;
            currentlySelectedBox.Margin = 0;
            GetScoreLabel(previousScore).Opacity = 0;
        }

        private int GetTappedScore(object sender)
        {
            var score = sender as Element;

            if (score == null)
                return 0;

            // AddScore sets ClassId to the score's digits. Text that isn't numeric throws here.
            return Convert.ToInt16(score.ClassId);
        }

        private BoxView GetScoreBox(int score)
        {
            // Unknown scores such as -1 find no registered name and fall back to Score0.
            return (this.FindByName($"Score{score}") as BoxView) ?? Score0;
        }

        private Label GetScoreLabel(int score)
        {
            return (this.FindByName($"Label{score}") as Label) ?? Label0;
        }

        private async void SendFeedbackButton_Clicked(object sender, EventArgs e)
        {
            if (ParentContainer == null)
                return;

            var parentContainer = ParentContainer;

            try
            {
                // The request starts before the splash appears, so the two overlap. Awaiting it
                // together with the delay keeps the splash up for at least 2000 ms.
                var promoterScoreTask = App.AppManager.MainApiClient.SetNetPromoterScore(score, feedback);

                await parentContainer.PresentSubPage(new NetPromoterScoreSplashSubPage(), SubPageTransition.SlideHorizontal);

                var waitTask = Task.Delay(DONE_SPLASH_PAGE_DURATION);

                await Task.WhenAll(promoterScoreTask, waitTask);

            }
            catch (ApiClientException ex)
            {
                await Alert.ShowFromException(ex);
                // Removes the splash after the alert; the finally block then dismisses the
                // remaining page types.
                await parentContainer.DismissCurrentSubPage(SubPageTransition.SlideHorizontal);
            }
            finally
            {
                // Runs after both success and an API failure.
                await parentContainer.DismissPageTypes(new[]
                {
                    typeof(NetPromoterScoreSubPage),
                    typeof(NetPromoterScoreSplashSubPage)
                }, SubPageTransition.SlideHorizontal);
            }
        }

		#region Layout

		/// <summary>
		/// Grid columns alternate: score n sits in column 2n and 1-unit dividers fill the odd
		/// columns. The first and last score columns are 1.1 stars wide. Row 1 description labels
		/// span 7 columns from their score. Labels 8–10 span 5 columns that end under their own
		/// score: for example Label8 covers columns 12–16.
		/// </summary>
		private void InitializeComponent()
		{
			INameScope nameScope = new NameScope();
			NameScope.SetNameScope(this, nameScope);

			BackgroundColor = Color.White;

			var contentStack = new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(0, 15)
			};

			contentStack.Children.Add(new Label
			{
				Text = Translate("NetPromoterScoreScreen_Question_1"),
				Margin = new Thickness(15, 30, 15, 30),
				Style = GetStyle("TitleBrandonDark")
			});

			// score grid: 11 score cells separated by 1px divider columns
			Grid = new Grid
			{
				Margin = new Thickness(15, 0),
				Padding = new Thickness(1),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.White,
				ColumnSpacing = 0,
				RowSpacing = 10
			};
			nameScope.RegisterName("Grid", Grid);

			Grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
			Grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

			Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.1, GridUnitType.Star) });

			for (var column = 1; column < 20; column++)
			{
				Grid.ColumnDefinitions.Add(new ColumnDefinition
				{
					Width = column % 2 == 1 ? new GridLength(1) : GridLength.Star
				});
			}

			Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.1, GridUnitType.Star) });

			var border = new Frame
			{
				Margin = new Thickness(-1),
				CornerRadius = 4,
				HasShadow = false,
				BorderColor = GetColor("InputLines"),
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			Xamarin.Forms.Grid.SetColumnSpan(border, 21);
			Grid.Children.Add(border, 0, 0);

			for (var column = 1; column < 20; column += 2)
			{
				Grid.Children.Add(new BoxView { Color = GetColor("InputLines") }, column, 0);
			}

			Score0 = AddScore(nameScope, 0);
			Score0.CornerRadius = new CornerRadius(4, 0, 4, 0);

			Score1 = AddScore(nameScope, 1);
			Score2 = AddScore(nameScope, 2);
			Score3 = AddScore(nameScope, 3);
			Score4 = AddScore(nameScope, 4);
			Score5 = AddScore(nameScope, 5);
			Score6 = AddScore(nameScope, 6);
			Score7 = AddScore(nameScope, 7);
			Score8 = AddScore(nameScope, 8);
			Score9 = AddScore(nameScope, 9);

			Score10 = AddScore(nameScope, 10);
			Score10.BackgroundColor = Color.White;
			Score10.CornerRadius = new CornerRadius(0, 4, 0, 4);

			Label0 = AddScoreText(nameScope, "Label0", "NetPromoterScoreScreen_Very_Bad", 0, 7, TextAlignment.Start);
			Label1 = AddScoreText(nameScope, "Label1", "NetPromoterScoreScreen_Mostly_Bad", 2, 7, TextAlignment.Start);
			Label2 = AddScoreText(nameScope, "Label2", "NetPromoterScoreScreen_Mostly_Bad", 4, 7, TextAlignment.Start);
			Label3 = AddScoreText(nameScope, "Label3", "NetPromoterScoreScreen_Somewhat_Bad", 6, 7, TextAlignment.Start);
			Label4 = AddScoreText(nameScope, "Label4", "NetPromoterScoreScreen_Somewhat_Bad", 8, 7, TextAlignment.Start);
			Label5 = AddScoreText(nameScope, "Label5", "NetPromoterScoreScreen_Neutral", 10, 7, TextAlignment.Start);
			Label6 = AddScoreText(nameScope, "Label6", "NetPromoterScoreScreen_Somewhat_Good", 12, 7, TextAlignment.Start);
			Label7 = AddScoreText(nameScope, "Label7", "NetPromoterScoreScreen_Somewhat_Good", 14, 7, TextAlignment.Start);
			Label8 = AddScoreText(nameScope, "Label8", "NetPromoterScoreScreen_Moderately_Good", 12, 5, TextAlignment.End);
			Label9 = AddScoreText(nameScope, "Label9", "NetPromoterScoreScreen_Mostly_Good", 14, 5, TextAlignment.End);
			Label10 = AddScoreText(nameScope, "Label10", "NetPromoterScoreScreen_Very_Good", 16, 5, TextAlignment.End);

			contentStack.Children.Add(Grid);

			FeedbackQuestion = new Label
			{
				Opacity = 0,
				Text = Translate("NetPromoterScoreScreen_Question_2"),
				Margin = new Thickness(15, 5, 15, 10),
				Style = GetStyle("SubtitleLabelDark")
			};
			nameScope.RegisterName("FeedbackQuestion", FeedbackQuestion);
			contentStack.Children.Add(FeedbackQuestion);

			FeedbackTextInput = new PlainTextEditor
			{
				Keyboard = Keyboard.Chat,
				TextTransform = TextTransform.Default,
				Placeholder = Translate("NetPromoterScoreScreen_Feedback_Placeholder"),
				BackgroundColor = Color.White,
				IsTextPredictionEnabled = false,
				Style = GetStyle("TextLabelDark"),
				PlaceholderColor = GetColor("TwilightGreyColor"),
				TextColor = GetColor("FlowDefaultDarkTextColor"),
				HeightRequest = 100
			};
			FeedbackTextInput.SetBinding(Editor.TextProperty, "EntryText");
			nameScope.RegisterName("FeedbackTextInput", FeedbackTextInput);

			FeedbackInput = new Frame
			{
				Opacity = 0,
				Margin = new Thickness(15, 0),
				Padding = new Thickness(10),
				CornerRadius = 4,
				BorderColor = GetColor("InputLines"),
				HasShadow = false,
				Content = FeedbackTextInput
			};
			nameScope.RegisterName("FeedbackInput", FeedbackInput);
			contentStack.Children.Add(FeedbackInput);

			SendFeedbackButton = new LargeButton
			{
				IsExtraLarge = true,
				Text = Translate("NetPromoterScoreScreen_Button"),
				Margin = new Thickness(15, 30, 15, 15),
				VerticalOptions = LayoutOptions.EndAndExpand,
				HorizontalOptions = LayoutOptions.Fill,
				NormalBackgroundColor = GetColor("ActiveCheckBox"),
				TextColor = GetColor("DefaultBackgroundColorLight")
			};
			SendFeedbackButton.Clicked += SendFeedbackButton_Clicked;
			nameScope.RegisterName("SendFeedbackButton", SendFeedbackButton);
			contentStack.Children.Add(SendFeedbackButton);

			Content = new ScrollView { Content = contentStack };
		}

		/// <summary>
		/// Add the background box and the tappable number label for a score
		/// </summary>
		private BoxView AddScore(INameScope nameScope, int score)
		{
			// The box is added before the label in the same cell, so the label is drawn on top and
			// receives taps.
			var scoreBackground = new BoxView();
			Grid.Children.Add(scoreBackground, score * 2, 0);
			nameScope.RegisterName("Score" + score, scoreBackground);

			var scoreLabel = new Label
			{
				ClassId = score.ToString(),
				Text = score.ToString(),
				Style = GetStyle("SubtitleLabelDark"),
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center
			};

			// The gesture sits on the label, whose ClassId carries the score.
			var tapGesture = new TapGestureRecognizer();
			tapGesture.Tapped += Score_Tapped;
			scoreLabel.GestureRecognizers.Add(tapGesture);

			Grid.Children.Add(scoreLabel, score * 2, 0);

			return scoreBackground;
		}

		/// <summary>
		/// Add a hidden description label below the scores
		/// </summary>
		private Label AddScoreText(INameScope nameScope, string name, string textKey, int column, int columnSpan, TextAlignment alignment)
		{
			var label = new Label
			{
				Text = Translate(textKey),
				HorizontalTextAlignment = alignment,
				Style = GetStyle("TextLabelTwilightSmall"),
				Opacity = 0
			};

			Xamarin.Forms.Grid.SetColumnSpan(label, columnSpan);
			Grid.Children.Add(label, column, 1);
			nameScope.RegisterName(name, label);

			return label;
		}

		private static Style GetStyle(string key)
		{
			return (Style)App.Current.Resources[key];
		}

		private static Color GetColor(string key)
		{
			return (Color)App.Current.Resources[key];
		}

		/// <summary>
		/// Evaluates the localization markup extension directly to get the text for the key.
		/// </summary>
		private static string Translate(string key) =>
			(string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);

		#endregion
    }
}
