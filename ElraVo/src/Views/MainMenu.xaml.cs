/*
 * Builds and animates a slide-in side menu that lives inside a sub-page container's absolute
 * layout. Each Show call rebuilds the item list for the current platform and filters it by config
 * flags and a cached clinician response. It then attaches the menu off-screen to the left and
 * slides it to x = 0 over 250 ms. Picking an item either swaps in a new sub-page of the item's
 * type or runs the item's action, then slides the menu back out. Repeated taps on two labels open
 * a web view or a debug page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElraVo.Localization;
using ElraVo.Models;
using ElraVo.Pages.DebugPage;
using ElraVo.SubPages;
using ElraVo.Utils;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace ElraVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMenu : Grid
    {
        private readonly SubPageContainer subPageContainer;
        /// <summary>
        /// Counts taps on the stimulation-time control; the web view opens on the fifth tap.
        /// </summary>
        private int stimulationTimeClicks;
        private int copyrightClicks;

        /// <summary>
        /// Used as a negative x offset so the hidden menu sits fully left of the visible area.
        /// </summary>
        public double MenuWidth => MenuColumn.Width.Value;

        public List<MainMenuItem> MainMenuItems { get; private set; } = new List<MainMenuItem>();

        /// <summary>
        /// Set to false while a selection is being handled, so selection events fired during the
        /// awaits are ignored.
        /// </summary>
        private bool isListEnabled = true;

        public MainMenu(SubPageContainer subPageContainer)
        {
            this.subPageContainer = subPageContainer;
            InitializeComponent();

            // The menu stays hidden until Show positions and reveals it.
            IsVisible = false;
        }

        private async Task CreateMenuItems()
        {
            // On any other platform the current list is kept as it is.
            MainMenuItems = Device.RuntimePlatform switch
            {
                "Android" => MainMenuItem.MainMenuItemsAndroid,
                "iOS" => MainMenuItem.MainMenuItemsiOS,
                _ => MainMenuItems,
            };

            if (!Config.ShowShop)
            {
                MainMenuItems.RemoveAll(item => item.Title == Lang.Menu_Shop);
            }

            if (!Config.ShowActivityCharts)
            {
                MainMenuItems.RemoveAll(item => item.Title == Lang.MainMenuItem_Activity_charts);
            }

            // The clinic item is removed when the cached response is null or IsActiveClinician is
            // not true.
            var clinicianResponse = await App.AppManager.UserManager.ClinicianClinicConnectionsResponseCacher.LoadCachedResponse();

            if (clinicianResponse?.IsActiveClinician != true)
            {
                MainMenuItems.RemoveAll(item => item.Title == Lang.MainMenuItem_YourClinic);
            }

            MenuItemsCollectionView.ItemsSource = MainMenuItems;

            CopyrightLabel.Text = GetVersionString();
            AddToParent();
        }

        private string GetVersionString()
        {
            return $"© Example Health, v{VersionTracking.CurrentVersion}";
        }

        public async Task Show()
        {
            await CreateMenuItems();

            var parent = Parent as AbsoluteLayout;
            // Parent must be an AbsoluteLayout; AddToParent in CreateMenuItems adds the menu to
            // one. Raising it to the top makes the menu draw over the current sub-page.
            parent.RaiseChild(this);

            IsVisible = true;

            var endLayout = new Rectangle(0, Y, Width, Height);
            await this.LayoutTo(endLayout, 250, Easing.CubicOut);
            // After the slide, the proportional bounds (0, 0, 1, 1) let the menu fill the
            // container if it resizes.
            AbsoluteLayout.SetLayoutBounds(this, new Rectangle(0, 0, 1, 1));

            // Each item gets 61 units of height, so 6 items give a row height of 366.
            MenuRowDefinition.Height = MainMenuItems.Count * 61;
        }

        public async Task Hide(bool isAnimated = true)
        {
            if (isAnimated)
            {
                var endLayout = new Rectangle(-MenuWidth, Y, Width, Height);
                await this.LayoutTo(endLayout, 250, Easing.CubicOut);
            }

            // The same off-screen bounds are applied whether or not the slide was animated.
            AbsoluteLayout.SetLayoutBounds(this, new Rectangle(-MenuWidth, 0, 1, 1));
            IsVisible = false;
        }

        private void AddToParent()
        {
            subPageContainer.Children.Add(this,
                new Rectangle(-MenuWidth, 0, 1, 1),
                AbsoluteLayoutFlags.All);
        }

        private async void OnCollectionViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isListEnabled)
            {
                isListEnabled = false;
                var item = MenuItemsCollectionView.SelectedItem as MainMenuItem;

                if (item != null)
                {
                    if (item.SubPageType != null)
                    {
                        await OpenSubPage(item.SubPageType);
                    }
                    else
                    {
                        item.Action?.Invoke();
                    }

                    await Hide();
                }

                isListEnabled = true;
            }
        }

        private async Task OpenSubPage(Type subPageType)
        {
            var currentSubPage = subPageContainer.CurrentSubPage;

            // Choosing the page already shown does nothing, so no duplicate page is stacked.
            if (currentSubPage != null && subPageType == currentSubPage.GetType())
            {
                return;
            }

            // Activator needs a public parameterless constructor; types that do not derive from
            // BaseSubPage are skipped.
            if (Activator.CreateInstance(subPageType) is BaseSubPage subPage)
            {
                // The new page is presented before the old one is removed, so the slide runs over
                // the old page.
                await subPageContainer.PresentSubPage(subPage, SubPageTransition.SlideHorizontal);

                if (currentSubPage != null)
                {
                    subPageContainer.RemoveSubPage(currentSubPage);
                }
            }
        }

        private async void OnOutsideTap(object sender, EventArgs e)
        {
            await Hide();
        }

        private async void StimulationTime_Clicked(object sender, EventArgs e)
        {
            stimulationTimeClicks++;
            if(stimulationTimeClicks == 5)
            {
                await subPageContainer.PresentSubPage(new WebViewSubPage(), SubPageTransition.SlideHorizontal);
                // Resetting means another five taps are needed to open the web view again.
                stimulationTimeClicks = 0;
            }
        }

        private void Copyright_Clicked(object sender, EventArgs e)
        {
            copyrightClicks++;
            // The debug page opens only on the fifth tap, and only when the current user's email
            // passes IsFlowEmailAddress.
            if (copyrightClicks == 5 && App.AppManager.UserManager.CurrentUser?.Email?.IsFlowEmailAddress() == true)
            {
                Navigation.PushAsync(new DebugMenuPage());
                copyrightClicks = 0;
            }
        }
    }
}
