using ElraVo.Views;
using Xamarin.Forms;
using ElraVo.Localization;
using System;
using System.Threading.Tasks;
using ElraVo.Api;

namespace ElraVo.SubPages.NetPromoterScore
{
    public partial class NetPromoterScoreSubPage : BaseSubPage
    {
        private const int DONE_SPLASH_PAGE_DURATION = 2000;
        private int score = 0;
        private string feedback => FeedbackTextInput.Text;

        /// <summary>
        /// -1 means nothing is selected yet. On the first tap GetScoreBox(-1) falls back to Score0,
        /// so clearing just resets box 0.
        /// </summary>
        private int previousScore = -1;

        public NetPromoterScoreSubPage()
        {
            InitializeComponent();
            Title = Lang.NetPromoterScoreScreen_Toolbar;
            AllowNativeBackButton = false;
            ShowToolbarMenuButton = false;
            ShowToolbarStimulationButton = false;
            // Enabled only by Score_Tapped, so a score must be picked before sending.
            SendFeedbackButton.IsEnabled = false;
        }

        private async void Score_Tapped(object sender, EventArgs e)
        {
            if (!(sender is Element))
            {
                return;
            }

            this.score = GetTappedScore(sender);

            if (this.score != previousScore)
            {
                ClearPreviousScore(previousScore);
                previousScore = this.score;
                SetCurrentScore(this.score);
            }

            SendFeedbackButton.IsEnabled = true;

            // Fades in only on the first pick, since later taps find both already at opacity 1.
            if (FeedbackQuestion.Opacity == 0 || FeedbackInput.Opacity == 0)
            {
                await Task.WhenAll(FeedbackQuestion.FadeTo(1, 300, Easing.CubicInOut), FeedbackInput.FadeTo(1, 300, Easing.CubicInOut));
            }
        }

        private void SetCurrentScore(int score)
        {
            var scoreBox = GetScoreBox(score);
            // A negative margin grows the selected box by one unit on each side, and
            // ClearPreviousScore sets it back to 0.
            scoreBox.Margin = -1;
            var backgroundColor = GetNetPromoterScoreBackgroundColor(score);

            scoreBox.BackgroundColor = backgroundColor;

            GetScoreLabel(score).Opacity = 1;
        }

        private Color GetNetPromoterScoreBackgroundColor(int score)
        {
            var backgroundColor = Color.White;
            // Bands: 0–1, 2, 3–4, 5, 6, 7–8, and everything above 8.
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

            // A null ClassId gives 0, while a non-numeric one makes Convert throw.
            return Convert.ToInt16(score.ClassId);
        }

        private BoxView GetScoreBox(int score)
        {
            // Any score without a matching named box, such as -1, resolves to Score0 instead of
            // null.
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

            // Captured before any await so the later dismiss calls still have a container even if
            // ParentContainer changes while the page is being torn down.
            var parentContainer = ParentContainer;

            try
            {
                // Started before the splash is shown so the request runs during the splash, and
                // WhenAll keeps the splash up for at least 2000 ms even when the server answers
                // sooner.
                var promoterScoreTask = App.AppManager.MainApiClient.SetNetPromoterScore(score, feedback);

                await parentContainer.PresentSubPage(new NetPromoterScoreSplashSubPage(), SubPageTransition.SlideHorizontal);

                var waitTask = Task.Delay(DONE_SPLASH_PAGE_DURATION);

                await Task.WhenAll(promoterScoreTask, waitTask);

            }
            catch (ApiClientException ex)
            {
                await Alert.ShowFromException(ex);
                await parentContainer.DismissCurrentSubPage(SubPageTransition.SlideHorizontal);
            }
            finally
            {
                // This also runs after the catch block, so both the splash and this page are
                // dismissed whether the request succeeded or failed.
                await parentContainer.DismissPageTypes(new[]
                {
                    typeof(NetPromoterScoreSubPage),
                    typeof(NetPromoterScoreSplashSubPage)
                }, SubPageTransition.SlideHorizontal);
            }
        }
    }
}
