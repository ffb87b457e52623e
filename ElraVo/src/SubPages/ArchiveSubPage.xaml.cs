/*
 * Shows an archive screen with two tabs: completed treatment sessions and videos. The constructor
 * binds the video list and fills the sessions list with five placeholders. OnAppearing first
 * renders any cached archive response, then requests a fresh one and rebuilds both lists only when
 * the loader flags it as updated. Tapping a session opens that completed chat session for review,
 * and tapping a video opens a YouTube sub-page, both presented through ParentContainer. A shared
 * isListEnabled flag makes taps be ignored while a session review is being opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Acr.UserDialogs;

using Xam.Plugin.TabView;

using Xamarin.Forms;
using Xamarin.Forms.Internals;

using ElraVo.Api.V2;
using ElraVo.Localization;
using ElraVo.Models;
using ElraVo.SubPages.ChatActivitySubPages;
using ElraVo.Utils;
using ElraVo.ViewModels;
using ElraVo.Views;
using ElraVo.Views.Cells.Archive;

namespace ElraVo.SubPages
{
    public partial class ArchiveSubPage : BaseSubPage
    {
        /// <summary>
        /// Set to false while a tapped cell is being handled, so both click handlers ignore further
        /// taps until it is set back to true.
        /// </summary>
        private bool isListEnabled = true;

        /// <summary>
        /// Becomes the sessions list's ItemsSource once real data arrives, and each of its items is
        /// subscribed to SessionCell_Clicked.
        /// </summary>
        private readonly FasterObservableCollection<SessionCellViewModel> sessionViewModels = new FasterObservableCollection<SessionCellViewModel>();
        /// <summary>
        /// Shown in the sessions list until InitSessions swaps the ItemsSource to
        /// sessionViewModels.
        /// </summary>
        private readonly FasterObservableCollection<SessionCellPlaceholderViewModel> sessionPlaceholderViewModels = new FasterObservableCollection<SessionCellPlaceholderViewModel>();
        /// <summary>
        /// Bound once here, and InitVideos refills it in place, so the binding never has to be
        /// reassigned.
        /// </summary>
        private readonly FasterObservableCollection<ArchiveVideoViewModel> videoViewModels = new FasterObservableCollection<ArchiveVideoViewModel>();

        public ArchiveSubPage()
        {
            InitializeComponent();

            Title = Lang.MainMenuItem_Archive;

            AllowNativeBackButton = true;
            ShowToolbarBackButton = true;
            ShowToolbarMenuButton = false;

            VideosCollectionView.ItemsSource = videoViewModels;

            InitSessionPlaceholders();
        }

        public async override void OnAppearing()
        {
            base.OnAppearing();

            // The cached response lets the lists render before the fresh load below completes.
            ArchiveResponseModel cachedArchive = await App.AppManager.UserManager.ArchiveResponseCacher.LoadCachedResponse();

            if (cachedArchive != null)
            {
                // Adding a delay to ensure views are initialized
                await Task.Delay(1);

                // On older Android, sessions are also held back until the page's transition-in
                // finishes. Elsewhere sessions are filled at once and only the videos wait for it.
                if (PlatformUtils.IsOldAndroid())
                {
                    await WaitForTransitionIn();
                }

                InitSessions(cachedArchive.Sessions);

                await WaitForTransitionIn();

                InitVideos(cachedArchive.Videos);
            }

            // When isUpdated is false the callback returns early, so whatever the cached load put
            // on screen stays as it is.
            await App.AppManager.UserManager.ArchiveResponseCacher.LoadResponse(async (loadedResponse, isUpdated) =>
            {
                if (isUpdated == false)
                {
                    return;
                }

                // Adding a delay to ensure views are initialized
                await WaitForTransitionIn();

                InitSessions(loadedResponse.Sessions);

                InitVideos(loadedResponse.Videos);
            });
        }

        /// <summary>
        /// Builds five empty placeholder view models and points the sessions list at them.
        /// </summary>
        private void InitSessionPlaceholders()
        {
            SessionCellPlaceholderViewModel[] placeholders = new SessionCellPlaceholderViewModel[5];

            for (var i = 0; i < 5; i++)
            {
                placeholders[i] = new SessionCellPlaceholderViewModel();
            }

            sessionPlaceholderViewModels.Clear();
            sessionPlaceholderViewModels.AddRange(placeholders);

            SessionsCollectionView.ItemsSource = sessionPlaceholderViewModels;
        }

        /// <summary>
        /// A null input leaves the current list (placeholders or earlier sessions) untouched.
        /// Otherwise new view models are built into a temporary list and swapped in with one Clear
        /// and one AddRange. The click handler is then attached to each of them.
        /// </summary>
        private void InitSessions(IEnumerable<TreatmentProgramItemModel> treatmentProgramSessions)
        {
            if (treatmentProgramSessions == null)
            {
                return;
            }

            List<SessionCellViewModel> tempSessionViewModels = new List<SessionCellViewModel>();

            treatmentProgramSessions.ForEach(session => {
                tempSessionViewModels.Add(new SessionCellViewModel(session));
            });

            sessionViewModels.Clear();
            sessionViewModels.AddRange(tempSessionViewModels);

            foreach (SessionCellViewModel sessionViewModel in sessionViewModels)
            {
                sessionViewModel.Clicked += SessionCell_Clicked;
            }

            SessionsCollectionView.ItemsSource = sessionViewModels;
        }

        /// <summary>
        /// Keeps only media whose IsVideo is true. For example, three media items of which one is a
        /// video yield one cell. A null input leaves the list unchanged.
        /// </summary>
        private void InitVideos(IEnumerable<MessageMediaContent> messageMediaContents)
        {
            if (messageMediaContents == null)
            {
                return;
            }

            List<ArchiveVideoViewModel> tempVideoViewModels = new List<ArchiveVideoViewModel>();

            messageMediaContents
                .Where(media => media.IsVideo)
                .ForEach(video => {
                    tempVideoViewModels.Add(new ArchiveVideoViewModel(video));
                });

            videoViewModels.Clear();
            videoViewModels.AddRange(tempVideoViewModels);

            foreach (ArchiveVideoViewModel videoViewModel in videoViewModels)
            {
                videoViewModel.Clicked += VideoCell_Clicked;
            }
        }

        /// <summary>
        /// Shows the selected tab's header in black and greys out the other. Indices other than 0
        /// and 1 change nothing.
        /// </summary>
        private void TabView_OnPositionChanged(object sender, Xam.Plugin.TabView.PositionChangedEventArgs e)
        {
            switch (TabView.SelectedTabIndex)
            {
                case 0:
                    SessionsTabItem.HeaderTextColor = Color.Black;
                    VideosTabItem.HeaderTextColor = Color.Gray;
                    break;
                case 1:
                    VideosTabItem.HeaderTextColor = Color.Black;
                    SessionsTabItem.HeaderTextColor = Color.Gray;
                    break;
            }
        }

        /// <summary>
        /// The sender is the view model that raised Clicked. A session without a UserSession gives
        /// a null id, which ReviewCompletedChatSession ignores.
        /// </summary>
        private async void SessionCell_Clicked(object sender, EventArgs e)
        {
            if (isListEnabled == false)
            {
                return;
            }

            if (sender is SessionCellViewModel selectedSessionViewModel)
            {
                isListEnabled = false;

                await ReviewCompletedChatSession(selectedSessionViewModel.ProgramItem.UserSession?.Id);

                isListEnabled = true;
            }
        }

        /// <summary>
        /// A loading dialog stays up while the chat sub-page is built and presented, and disposing
        /// it at the end of the using block hides it. Nothing is presented if building returns null
        /// or the page has no ParentContainer.
        /// </summary>
        private async Task ReviewCompletedChatSession(string userSessionId)
        {
            if (userSessionId == null)
            {
                return;
            }

            using (UserDialogs.Instance.Loading(String.Empty))
            {
                ChatSubPage chatSubPage = await ChatSubPage.InitReviewCompletedChatSubPage(userSessionId);

                if (chatSubPage != null && ParentContainer != null)
                {
                    await ParentContainer.PresentSubPage(chatSubPage, SubPageTransition.SlideHorizontal);
                }
            }
        }

        /// <summary>
        /// Only videos with a non-null VideoUrl are opened.
        /// </summary>
        private void VideoCell_Clicked(object sender, EventArgs e)
        {
            if (isListEnabled == false)
            {
                return;
            }

            if (sender is ArchiveVideoViewModel selectedVideoViewModel && selectedVideoViewModel.VideoUrl != null)
            {
                isListEnabled = false;

                OpenVideo(selectedVideoViewModel.VideoUrl);

                isListEnabled = true;
            }
        }

        /// <summary>
        /// The VideoUrl value is passed on as the video id for YouTubeActivitySubPage. Nothing
        /// happens if the page has no ParentContainer.
        /// </summary>
        private async void OpenVideo(string videoId)
        {
            if (ParentContainer == null)
            {
                return;
            }

            await ParentContainer.PresentSubPage(new YouTubeActivitySubPage(videoId), SubPageTransition.SlideHorizontal);
        }
    }
}
