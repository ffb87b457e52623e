/*
 * Builds a score page entirely in code: a grid of eleven tappable numbers (0–10), hidden
 * description labels under them, a hidden follow-up question with a text editor, and a send
 * button. Tapping a number parses the label's ClassId, colors that number's background box, fades
 * in the question and editor, and shows a run of description labels. The background colors also
 * hold the selection: the send handler reads the score back from them. It then adds the editor
 * text and a number from the main repository, and posts JSON off the UI thread. If the post
 * throws, the score is queued instead.
 */
using System;
using System.Net;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

using Newtonsoft.Json;

using ElraVo.Extensions;

using ElraVo.Views;


namespace ElraVo.SubPages.NetPromoterScore
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NetPromoterScoreSubPage : BaseSubPage
	{
		#region Constructors

		public NetPromoterScoreSubPage()
		{
			InitializeComponent();
		}

		#endregion

		#region Layout

		/// <summary>
		/// Every named element is registered in a fresh name scope, which is what lets FindByName
		/// in UpdateView and GetScoreFromView find the score boxes. The grid has 21 columns:
		/// 1.1-star at both ends, 1px at odd indexes 1–19, and star at even indexes 2–18.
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
				Text = "NetPromoterScoreScreen_Question_1".TranslateExtension(),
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
				Text = "NetPromoterScoreScreen_Question_2".TranslateExtension(),
				Margin = new Thickness(15, 5, 15, 10),
				Style = GetStyle("SubtitleLabelDark")
			};
			nameScope.RegisterName("FeedbackQuestion", FeedbackQuestion);
			contentStack.Children.Add(FeedbackQuestion);

			FeedbackTextInput = new PlainTextEditor
			{
				Keyboard = Keyboard.Chat,
				TextTransform = TextTransform.Default,
				Placeholder = "NetPromoterScoreScreen_Feedback_Placeholder".TranslateExtension(),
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
				Text = "NetPromoterScoreScreen_Button".TranslateExtension(),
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
			var scoreBackground = new BoxView();
			// Score n goes in column n*2, between the 1px dividers, so score 10 lands in the last
			// column, 20.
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

			var tapGesture = new TapGestureRecognizer();
			tapGesture.Tapped += Score_Tapped;
			scoreLabel.GestureRecognizers.Add(tapGesture);

			// Added after the background box, so it sits above it in the same cell and receives
			// the taps; ClassId carries the number that Score_Tapped parses.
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
				Text = textKey.TranslateExtension(),
				HorizontalTextAlignment = alignment,
				Style = GetStyle("TextLabelTwilightSmall"),
				Opacity = 0
			};

			// A span of 7 covers about three and a half score cells, e.g. Label1 at column 2 runs
			// through column 8.
			Xamarin.Forms.Grid.SetColumnSpan(label, columnSpan);
			Grid.Children.Add(label, column, 1);
			nameScope.RegisterName(name, label);

			return label;
		}

		private static Style GetStyle(string key)
		{
			// A resource of another type makes this cast throw.
			return (Style)App.Current.Resources[key];
		}

		private static Color GetColor(string key)
		{
			return (Color)App.Current.Resources[key];
		}

		#endregion

		#region Methods

		/// <summary>
		/// Update view based on selected score number between 0 and 10
		/// </summary>
		/// <param name="score"></param>
		private void UpdateView(int score)
		{
			// set the feedback question text
			var feedbackText = "";

			// Looked up before the reset loop below, which clears all eleven boxes; only this one
			// is then recolored.
			var backgroundView = this.FindByName<BoxView>("Score" + score);

			for (var i = 0; i <= 10; i++)
			{
				this.FindByName<BoxView>("Score" + i).Color = Color.Default;
			}

			// background green has 3 settings, first for 0, 7-10, and from 1 to 6
			if (score <= 6 && score != 0)
			{
				feedbackText = "NetPromoterScoreScreen_feedback_not_happy";

				backgroundView.Color = (Color)App.Current.Resources["DefaultRedColor"];

				// calculate the distance between -1 and -11
				var distance = Math.Abs(score - StackViewGroup.Children.Count);

				distance = distance - 1; // -1 since this isn't animated

				// loop green views
				for (int i = 0; i < StackViewGroup.Children.Count; i++)
				{
					// Example with 11 children and score 3: distance is 8-1=7; child 0 has
					// ViewDistance 3 and animDistance 4, so it turns white after 4*30=120 ms,
					// while child 10 has animDistance 0 and turns white at once.
					var view = (BoxView)StackViewGroup.Children[i];

					if (view.Color == Color.White)
					{
						continue;
					}

					// only animate distant views
					if (distance > 0)
					{
						// determine distance between current view and score
						var ViewDistance = Math.Abs(i - score);

						// calculate how quickly we need them to disappear
						var animDistance = distance - ViewDistance;

						// calculate the rendering speed
						var animDelay = 30;

						// A negative animDistance means the child lies beyond distance, e.g. score
						// 6 with 11 children gives distance 4 and child 0 gives -2, so Math.Abs
						// makes it 2*50=100 ms.
						if (animDistance < 0)
						{
							// since the distances are close it animates really quickly, so I turn it down a bit
							animDelay = 50;
						}

						// make them disappear after a delay
						Device.StartTimer(new TimeSpan(0, 0, 0, 0, Math.Abs(animDistance * animDelay)), () =>
						{
							view.Color = Color.White;

							// Returning false makes the timer fire only once.
							return false;
						});
					}
					else
					{
						// else directly make them disappear
						view.Color = Color.White;
					}
				}
			}
			else if (score == 7 || score == 8 || score == 9 || score == 10)
			{
				feedbackText = "NetPromoterScoreScreen_feedback_happy";

				backgroundView.Color = (Color)App.Current.Resources["DefaultGreenColor"];
			}
			else
			{
				// Score 0 lands here because the first branch excludes it.
				feedbackText = "NetPromoterScoreScreen_feedback_normal";

				backgroundView.Color = (Color)App.Current.Resources["DefaultYellowColor"];
			}

			// this is a native iOS bug, these two lines of code
			// fixes the problem where on some iPhones the second
			// stackview doesn't want to surpass the 11
			StackViewGroup.ForceLayout();
			StackViewGroup.InvalidateMeasure();
			// --end form iOS

			FeedbackQuestion.FadeTo(0);

			// The fades are not awaited, so the text changes while the fade-out is still running.
			FeedbackQuestion.Text = feedbackText.TranslateExtension();

			FeedbackQuestion.FadeTo(1);

			FeedbackInput.FadeTo(1);

			// Alternates between 0 and -0.5 degrees on each call.
			FeedbackQuestion.Rotation = FeedbackQuestion.Rotation == 0 ? -0.5 : 0;
		}

		/// <summary>
		/// Update text labels for all the scores (very bad, mostly bad, etc.)
		/// </summary>
		/// <param name="score"></param>
		private void UpdateTextLables(int score)
		{
			// first set the text labels
			if (score <= 6)
			{
				// gather all the text labels at the bottom and make them invisible
				Label0.Opacity = 0;
				Label1.Opacity = 0;
				Label2.Opacity = 0;
				Label3.Opacity = 0;
				Label4.Opacity = 0;
				Label5.Opacity = 0;
				Label6.Opacity = 0;
				Label7.Opacity = 0;
				Label8.Opacity = 0;
				Label9.Opacity = 0;
				Label10.Opacity = 0;

				// show the ones based on the score
				if (score >= 0)
				{
					// Score 3 shows Label0 to Label3; scores 5 and 6 both stop at Label5.
					Label0.Opacity = 1;
				}

				if (score >= 1)
				{
					Label1.Opacity = 1;
				}

				if (score >= 2)
				{
					Label2.Opacity = 1;
				}

				if (score >= 3)
				{
					Label3.Opacity = 1;
				}

				if (score >= 4)
				{
					Label4.Opacity = 1;
				}

				if (score >= 5)
				{
					Label5.Opacity = 1;
				}
			}

			// For scores 7–9, Label0 to Label5 keep whatever opacity an earlier tap left them.
			if (score >= 7)
			{
				// gather all the text labels at the bottom and make them invisible
				Label6.Opacity = 0;
				Label7.Opacity = 0;
				Label8.Opacity = 0;
				Label9.Opacity = 0;
				Label10.Opacity = 0;

				if (score >= 7)
				{
					Label6.Opacity = 1;
				}

				if (score >= 8)
				{
					Label7.Opacity = 1;
				}

				if (score >= 9)
				{
					// Score 9 shows Label6 to Label8; Label9 appears only for 10.
					Label8.Opacity = 1;
				}

				if (score >= 10)
				{
					Label9.Opacity = 1;
				}

				// when user marks 10, we only want to show one label
				if (score == 10)
				{
					// A 10 shows only its own label and hides every other one.
					Label10.Opacity = 1;

					Label0.Opacity = 0;
					Label1.Opacity = 0;
					Label2.Opacity = 0;
					Label3.Opacity = 0;
					Label4.Opacity = 0;
					Label5.Opacity = 0;
					Label6.Opacity = 0;
					Label7.Opacity = 0;
					Label8.Opacity = 0;
					Label9.Opacity = 0;
				}
			}
		}

		public async Task TrySendToServerAsync(Score score)
		{
			// A successful post returns early and skips the queue; any exception is reported and
			// falls through to AddToFeedbackQueue.
			using (var client = new WebClient())
			{
				client.Headers["Content-Type"] = "application/json;charset=UTF-8";

				try
				{
					var json = JsonConvert.SerializeObject(score);

					var response = await client.UploadStringTaskAsync(Global.EndpointUrl + "/api/feedback.ashx", System.Net.WebRequestMethods.Http.Post, json);

					return;
				}
				catch (Exception ex)
				{
					analytics.Manager.SendError(ex);
				}
			}

			// Reached only when serializing or posting threw.
			AccountManager.AddToFeedbackQueue(score);
		}

		#endregion

		#region Actions    

		private void Score_Tapped(object sender, EventArgs e)
		{
			// ClassId was set by AddScore to the score's number.
			var tappedScore = int.Parse(((Label)sender).ClassId);

			UpdateView(tappedScore);

			UpdateTextLables(tappedScore);
		}

		private void SendFeedbackButton_Clicked(object sender, EventArgs e)
		{
			// Disabled so repeated taps don't send the same score twice.
			SendFeedbackButton.IsEnabled = false;

			// The score is read back from box colors; Feedback becomes an empty string when the
			// editor or its text is null.
			var score = new Score(GetScoreFromView());

			// get feedback text
			score.Feedback = FeedbackInput.Content != null
				? (((PlainTextEditor)FeedbackInput.Content).Text != null
					? ((PlainTextEditor)FeedbackInput.Content).Text
					: "")
				: "";

			score.Username = App.DatabaseMainRepository.GetNumber();

			// Runs off the UI thread and is not awaited, so the popup hides without waiting for
			// the send or the queue.
			Task.Run(() =>
			{
				_ = TrySendToServerAsync(score);
			});

			if (analytics.Enabled)
			{
				// Analytics is switched on only for this event and switched off again afterwards.
				analytics.Manager.SetEnabled(true);

				analytics.Manager.TrackEvent(typeof(NetPromoterScoreSubPage).Name, "nps_send_feedback_button", "clicked");

				analytics.Manager.SetEnabled(false);
			}

			PopUpViewService.HideFeedbackMe();
		}

		#endregion

		#region Helpers

		private int GetScoreFromView()
		{
			// Returns the last box whose color matches, red for 1–6 and green for 7–10. UpdateView
			// paints 0 yellow, so a selected 0 and no selection both return this starting 0.
			var score = 0;

			if (this.FindByName<BoxView>("Score0").Color == (Color)App.Current.Resources["DefaultRedColor"])
			{
				score = 0;
			}

			if (this.FindByName<BoxView>("Score1").Color == (Color)App.Current.Resources["DefaultRedColor"])
			{
				score = 1;
			}

			if (this.FindByName<BoxView>("Score2").Color == (Color)App.Current.Resources["DefaultRedColor"])
			{
				score = 2;
			}

			if (this.FindByName<BoxView>("Score3").Color == (Color)App.Current.Resources["DefaultRedColor"])
			{
				score = 3;
			}

			if (this.FindByName<BoxView>("Score4").Color == (Color)App.Current.Resources["DefaultRedColor"])
			{
				score = 4;
			}

			if (this.FindByName<BoxView>("Score5").Color == (Color)App.Current.Resources["DefaultRedColor"])
			{
				score = 5;
			}

			if (this.FindByName<BoxView>("Score6").Color == (Color)App.Current.Resources["DefaultRedColor"])
			{
				score = 6;
			}

			if (this.FindByName<BoxView>("Score7").Color == (Color)App.Current.Resources["DefaultGreenColor"])
			{
				score = 7;
			}

			if (this.FindByName<BoxView>("Score8").Color == (Color)App.Current.Resources["DefaultGreenColor"])
			{
				score = 8;
			}

			if (this.FindByName<BoxView>("Score9").Color == (Color)App.Current.Resources["DefaultGreenColor"])
			{
				score = 9;
			}

			if (this.FindByName<BoxView>("Score10").Color == (Color)App.Current.Resources["DefaultGreenColor"])
			{
				score = 10;
			}

			return score;
		}

		#endregion
	}
}
