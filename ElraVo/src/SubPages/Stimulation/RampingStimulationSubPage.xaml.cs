/*
 * Shows a headset ramp-up or pause screen, chosen from the headset's stimulation status when the
 * page is built. On appearing, it starts the ramp animation from the headset's time left and
 * measured current ratio. If ramping up with more than 10 seconds left, it fades itself out after
 * 10 seconds. Once shown, it closes the headset preparation and tingle sub pages in its parent
 * container.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElraVo.SubPages.Headset;
using ElraVo.SubPages.ChatActivitySubPages;
using ElraVo.Views;

namespace ElraVo.SubPages.Stimulation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RampingStimulationSubPage : BaseChatActivitySubPage
    {
        public bool IsRampingUp { get;}
        
        public RampingStimulationSubPage()
        {
            InitializeComponent();
            
            Title = "";
            
            ShowToolbarMenuButton = false;
            ShowToolbarBackButton = false;
            AllowNativeBackButton = false;

            // Read once here, so a later status change does not switch the labels or the timed
            // dismissal; any status other than RampUp counts as pausing.
            IsRampingUp = App.AppManager.Headset.StimulationStatus == ElraVo.Headset.HeadsetStimulationStatus.RampUp;
            
            UpdateStatusLabel();
        }

        public override async void OnAppearing()
        {
            base.OnAppearing();

            CurrentRampAnimation.StartAnimation(IsRampingUp, App.AppManager.Headset.GetRampTimeLeft(),
                (float) App.AppManager.Headset.GetMeasuredCurrentRatio());

            await DismissAfterTime();
        }

        public override async void OnAppeared()
        {
            if (ParentContainer == null)
                return;
            
            // These pages are closed with no transition.
            await ParentContainer.DismissPageTypes(new[]
            {
                typeof(PrepareHeadsetChatActivitySubPage), typeof(PrepareHeadsetSimpleSubPage),
                typeof(TingleChatActivitySubPage)
            }, SubPageTransition.None);
        }

        private async Task DismissAfterTime()
        {
            // Example: ramping up with 25 seconds left waits 10 seconds, then fades out; with 8
            // seconds left, or while pausing, the page stays.
            var timeLeft = App.AppManager.Headset.GetRampTimeLeft();
            
            //10 seconds has passed, dismiss page
            if (IsRampingUp && timeLeft > 10)
            {
                await Task.Delay(TimeSpan.FromSeconds(10));

                // Skips dismissing if the page was closed during the wait.
                if (Displayed)
                {
                    await Dismiss(SubPageTransition.Fade);                    
                }
            }
        }

        private void UpdateStatusLabel()
        {
            // Exactly one label set shows: the three ramping labels, or the pausing label.
            RampingStatusLabel1.IsVisible = IsRampingUp;
            RampingStatusLabel2.IsVisible = IsRampingUp;
            RampingStatusLabel3.IsVisible = IsRampingUp;
            
            PausingStatusLabel.IsVisible = !IsRampingUp;
        }
    }
}
