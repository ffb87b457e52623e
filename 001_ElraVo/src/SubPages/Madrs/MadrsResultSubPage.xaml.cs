using System;
using System.Collections.Generic;
using System.Linq;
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
        private bool shouldAskForPromoterScore;
        private IList<MadrsResultModel> madrsResults = new List<MadrsResultModel>();
        private MadrsResultModel lastMardsResult = new MadrsResultModel();

        /// <summary>
        /// A null list leaves the score, dot, explanation and graph unset and keeps the suicide
        /// alert at its XAML default.
        /// </summary>
        public MadrsResultSubPage(IList<MadrsResultModel> madrsResults, bool? shouldAskForPromoterScore)
        {
            InitializeComponent();
            
            AllowNativeBackButton = false;
            ShowToolbarMenuButton = false;
            ShowToolbarStimulationButton = false;
            UseLightToolbarButtons = true;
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
            Rectangle dotPosition = AbsoluteLayout.GetLayoutBounds(MadrsDot);
            dotPosition.X = xPositionOnColorGradient;
            AbsoluteLayout.SetLayoutBounds(MadrsDot, dotPosition);
        }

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
            
            await ParentContainer.PresentSubPage(new MadrsHelpPopup(), SubPageTransition.SlideVertical);
        }

        private async void HelplinesLabel_Tapped(object sender, EventArgs e)
        {
            // Opening the helplines goes through the exit warning because it leaves the app for
            // the browser.
            await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(Lang.HelplinesUrl), false, true);
        }
    }
}
