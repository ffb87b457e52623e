/*
 * Drives a toolbar that restyles itself for whichever sub page is current. UpdateCurrentSubPage
 * copies the page's title, button flags and light/dark choice into fields. It then starts a color
 * fade and a delayed status bar style change, and pushes the fields into the controls through
 * UpdateToolbarVisualState. The status bar color and style live in the application's shared
 * resources, so anything using those keys changes too. The left slot shows one button at a time:
 * close outranks back, and back outranks menu.
 */
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElraVo.SubPages;

namespace ElraVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Toolbar : ShadowFrame
    {
        bool isBackButtonVisible;
        bool isCloseButtonVisible;
        bool isMenuButtonVisible;
        bool isStimulationButtonVisible;
        bool useLightButtons;
        string Title { get; set; } = "";

        public Toolbar()
        {
            InitializeComponent();
            // All flags start false and the title empty, so the toolbar starts with every button
            // hidden.
            UpdateToolbarVisualState();
        }

        public void UpdateCurrentSubPage(BaseSubPage subPage, uint transitionDuration)
        {
            Title = subPage.Title;
            isStimulationButtonVisible = subPage.ShowToolbarStimulationButton;
            isBackButtonVisible = subPage.ShowToolbarBackButton;
            isCloseButtonVisible = subPage.ShowToolbarCloseButton;
            isMenuButtonVisible = subPage.ShowToolbarMenuButton;
            useLightButtons = subPage.UseLightToolbarButtons;
            ToolbarTitleLabel.Style = subPage.ToolbarTextStyle;
            FadeColor(subPage.ToolbarColor, transitionDuration);
            // This task is not awaited, so the method returns before the style changes, and the
            // switch lands halfway through the fade.
            SetStatusBarStyle(transitionDuration);
            UpdateToolbarVisualState();
        }

        void FadeColor(Color toColor, uint duration)
        {
            const int frameRate = 60;
            // Integer division: 1000 / 60 gives 16, so the fade ticks about 62 times a second.
            const uint fadeInterval = 1000 / frameRate; // 16 ms

            // The fade starts from the resource's current color, so a fade cut short by a new page
            // carries on from its midway color.
            Color fromColor = (Color)Application.Current.Resources["StatusBarColor"];
            Xamarin.Forms.Animation animation = new Xamarin.Forms.Animation(t => Application.Current.Resources["StatusBarColor"] = GetTransitionColor(fromColor, toColor, t), 0d, 1d);
            animation.Commit(this, "ToolbarColorFade", fadeInterval, duration);
        }

        async Task SetStatusBarStyle(uint transitionDuration)
        {
            // A 400 ms transition waits 200 ms here.
            await Task.Delay((int)(transitionDuration / 2));
            Application.Current.Resources["StatusBarStyle"] = useLightButtons ? StatusBarStyle.LightContent : StatusBarStyle.DarkContent;
        }

        /// <summary>
        /// Blends each channel linearly. At t = 0.5, black to white gives (0.5, 0.5, 0.5).
        /// </summary>
        static Color GetTransitionColor(Color fromColor, Color toColor, double t)
            => Color.FromRgba(
                fromColor.R + t * (toColor.R - fromColor.R),
                fromColor.G + t * (toColor.G - fromColor.G),
                fromColor.B + t * (toColor.B - fromColor.B),
                fromColor.A + t * (toColor.A - fromColor.A));

        void UpdateToolbarVisualState()
        {
            ToolbarTitleLabel.Text = Title;
            UpdateStimulationButtonVisualState();
            UpdateLeftButtonVisualState();
        }

        void UpdateStimulationButtonVisualState()
        {
            ToolbarCircleBase.IsEnabled = isStimulationButtonVisible;
            ToolbarCircleBase.IsVisible = isStimulationButtonVisible;
        }

        void UpdateLeftButtonVisualState()
        {
            // The flags are overwritten, so this precedence lasts until the next
            // UpdateCurrentSubPage resets them.
            if (isCloseButtonVisible)
            {
                isBackButtonVisible = false;
                isMenuButtonVisible = false;
            }

            if (isBackButtonVisible)
            {
                isMenuButtonVisible = false;
            }

            // Only back has light and dark images; close has a single image.
            BackButtonImageDark.IsVisible = isBackButtonVisible && !useLightButtons;
            BackButtonImageLight.IsVisible = isBackButtonVisible && useLightButtons;
            CloseButtonImage.IsVisible = isCloseButtonVisible;
            // Back and close share one control, so a close tap also raises BackButtonClicked.
            BackButton.IsVisible = isBackButtonVisible || isCloseButtonVisible;
            BackButton.IsEnabled = isBackButtonVisible || isCloseButtonVisible;

            MenuButton.IsEnabled = isMenuButtonVisible;
            MenuButton.IsVisible = isMenuButtonVisible;
            MenuButtonImage.IsVisible = isMenuButtonVisible;
        }

        /// <summary>
        /// Handlers receive the toolbar as sender, not the tapped button.
        /// </summary>
        void MenuButton_Clicked(object sender, EventArgs e) => MenuButtonClicked?.Invoke(this, EventArgs.Empty);
        void BackButton_Clicked(object sender, EventArgs e) => BackButtonClicked?.Invoke(this, EventArgs.Empty);

        internal event EventHandler MenuButtonClicked, BackButtonClicked;
    }
}
