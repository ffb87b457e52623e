/*
 * Keeps a stack of sub pages layered in one absolute layout, with the last list item as the
 * visible top page, and animates pushing and popping them with slide or fade transitions over a
 * shared black shadow view. PresentSubPage adds a page on top, and DismissCurrentSubPage animates
 * the top page away before RemoveSubPage detaches it. The other dismiss and remove methods take
 * pages out without animation. Each animated change replaces a shared completion source that
 * WaitForTransitionOut awaits, and raises CurrentSubPageWillChange before the change and
 * CurrentSubPageChanged after it. The container also shows timed toasts and pauses layout for
 * picture-in-picture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using ElraVo.SubPages;
using ElraVo.Utils;

namespace ElraVo.Views
{
	public class SubPageContainer : AbsoluteLayout
	{
		public delegate void CurrentSubPageChangedEventHandler(BaseSubPage subPage);
		public delegate void CurrentSubPageWillChangeEventHandler(BaseSubPage subPage, uint transitionDuration);

		/// <summary>
		/// Ordered from bottom to top, so the last element is CurrentSubPage, and each entry is
		/// also a child of this layout.
		/// </summary>
		private readonly List<BaseSubPage> subPages = new List<BaseSubPage>(10);
		/// <summary>
		/// Black box covering the whole container, raised just beneath a moving page so that it
		/// dims whatever lies below during a transition.
		/// </summary>
		private readonly BoxView slideShadow;

		public const int SubViewSlideHorizontalTime = 350;
		public const int SubViewFadeTime = 700;
		public const int SubViewSlideVerticalTime = 350;
		private const double SubViewShadowOpacity = 0.25;
		private double safeAreaBottomInsetiOS;

		private const int DefaultToastDuration = 3000;
		private const int ToastSlideTime = 300;

		private static readonly Point ToastMargin = new Point(20, 30);

		/// <summary>
		/// Replaced when a present or a two-page dismiss begins and completed when that animation
		/// ends, so WaitForTransitionOut follows the latest transition.
		/// </summary>
		private TaskCompletionSource<bool> animationOutCompletion = new TaskCompletionSource<bool>();
		
		public double SafeAreaBottomInsetiOS
		{
			get => safeAreaBottomInsetiOS;
			set
			{
				safeAreaBottomInsetiOS = value;
				// Only the top page is told about the new inset, since it is the one on screen.
				CurrentSubPage?.UpdateBottomSafeAreaiOS();
			}
		}

		public event CurrentSubPageChangedEventHandler CurrentSubPageChanged;
		public event CurrentSubPageWillChangeEventHandler CurrentSubPageWillChange;

		/// <summary>
		/// Null while the stack is empty.
		/// </summary>
		public BaseSubPage CurrentSubPage => subPages.Count <= 0 ? null : subPages[subPages.Count - 1];

		public SubPageContainer()
		{
			slideShadow = new BoxView
			{
				BackgroundColor = Color.Black,
				IsVisible = false
			};

			// Added before any page, so it sits below them all until RaiseChild lifts it.
			Children.Add(slideShadow, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
		}

		/// <summary>
		/// Dismisses the current subpage.
		/// </summary>
		public async Task DismissCurrentSubPage(SubPageTransition transition = SubPageTransition.SlideHorizontal)
		{
			if (CurrentSubPage != null)
			{
				var subPageToDismiss = CurrentSubPage;
				subPageToDismiss.OnDisappearing();

				// With a single page there is nothing to go back to, so the method stops here and
				// that page stays on the stack.
				var prevSubPage = subPages.Count <= 1 ? null : subPages[subPages.Count - 2];
				if (prevSubPage == null)
				{
					return;
				}
							
				animationOutCompletion = new TaskCompletionSource<bool>();
				
				// The page below must be visible before the animation starts so it shows as the
				// top page moves away. Pages added by AddSubPageBehindCurrent start hidden.
				prevSubPage.IsVisible = true;
				CurrentSubPageWillChange?.Invoke(prevSubPage, GetTransitionDuration(transition));

				switch (transition)
				{
					case SubPageTransition.Fade:
						await subPageToDismiss.FadeTo(0, SubViewFadeTime, Easing.CubicInOut);
						animationOutCompletion.TrySetResult(true);
						break;
					case SubPageTransition.SlideVertical:
						if (subPageToDismiss.DimBackground)
						{
							RaiseChild(slideShadow);
							slideShadow.Opacity = SubViewShadowOpacity;
							slideShadow.IsVisible = true;
						}

						RaiseChild(subPageToDismiss);
						await Task.WhenAll(subPageToDismiss.TranslateTo(0, subPageToDismiss.Height, SubViewSlideVerticalTime, Easing.CubicInOut),
							subPageToDismiss.FadeTo(0, SubViewSlideVerticalTime, Easing.CubicInOut),
							slideShadow.FadeTo(0, SubViewSlideHorizontalTime, Easing.Linear));
						slideShadow.IsVisible = false;
						animationOutCompletion.TrySetResult(true);
						break;
					case SubPageTransition.SlideHorizontal:
						RaiseChild(slideShadow);
						RaiseChild(subPageToDismiss);
						slideShadow.Opacity = SubViewShadowOpacity;
						slideShadow.IsVisible = true;
						slideShadow.FadeTo(0, SubViewSlideHorizontalTime, Easing.CubicInOut);
						// Keeps the page's size but moves its x to Width, just past the right
						// edge.
						var layout = new Rectangle(Width, subPageToDismiss.Y, subPageToDismiss.Width,
							subPageToDismiss.Height);
						await subPageToDismiss.LayoutTo(layout, SubViewSlideHorizontalTime, Easing.CubicInOut);
						await Task.Delay(50);
						slideShadow.IsVisible = false;
						animationOutCompletion.TrySetResult(true);
						break;
				}

				// Completes the source for transitions that no case handles, such as None.
				// TrySetResult ignores a second completion.
				animationOutCompletion.TrySetResult(true);

				// Removing the page only after the animation is what makes the previous page the
				// new CurrentSubPage.
				RemoveSubPage(subPageToDismiss);

				CurrentSubPage?.OnAppeared();
				
				if (CurrentSubPage != null)
				{
					CurrentSubPageChanged?.Invoke(CurrentSubPage);
				}
			}
		}

		/// <summary>
		/// Dismisses all subpages above the first one.
		/// </summary>
		public async Task DismissAllSubPages(SubPageTransition transition = SubPageTransition.SlideHorizontal)
		{
			if (CurrentSubPage != null)
			{
				// ToList copies the matches first, because RemoveSubPage changes subPages while
				// the loop runs. The first page stays, so the top page has one to be dismissed to.
				subPages
					.Skip(1)
					.Where(subPage => subPage != CurrentSubPage)
					.ToList()
					.ForEach(this.RemoveSubPage);

                // Only the top page is animated; the pages between it and the first were removed
                // without animation first.
                await DismissCurrentSubPage(transition);
			}
		}

		/// <summary>
		/// Takes every page except the top one out of the stack, without animation or change
		/// events.
		/// </summary>
		public void RemoveAllButTopSubpage()
		{
			if (CurrentSubPage != null)
			{
				subPages
					.Where(subPage => subPage != CurrentSubPage)
					.ToList()
					.ForEach(RemoveSubPage);
			}
		}
		
		
		/// <summary>
		/// Dismisses the subpages of the given types.
		/// </summary>
		public async Task DismissPageTypes(IList<Type> subPageTypes, SubPageTransition transition = SubPageTransition.SlideHorizontal)
		{
			if (CurrentSubPage != null)
			{
				var currentSubPage = CurrentSubPage;

				// FindAll returns a new list, so RemoveSubPage can change subPages while ForEach
				// runs. Types are compared exactly, so a subclass of a listed type does not match.
				subPages
					.FindAll(subPage => subPage != currentSubPage && subPageTypes.Contains(subPage.GetType()))
					.ForEach(this.RemoveSubPage);

				// A matching top page is dismissed with an animation, so the page beneath becomes
				// visible.
				if (subPageTypes.Contains(currentSubPage.GetType()))
				{
					await DismissCurrentSubPage(transition);
				}
			}
		}

        /// <summary>
        /// Dismisses the treatment session pages.
        /// </summary>
        /// <param name="sessionId">Session identifier.</param>
        public void DismissTreatmentSessionPages(string sessionId)
        {
			if (!sessionId.HasValue())
			{
				return;
			}

			// This can also remove the top page, without any animation, events or OnAppeared call
			// for the page below.
			subPages
				.FindAll(subPage => subPage.IsTreatmentSessionPage(sessionId))
				.ForEach(this.RemoveSubPage);
		}

        /// <summary>
        /// Detaches the page from the layout and the stack, then calls OnRemoved. It raises no
        /// events and does not notify the page that becomes the top.
        /// </summary>
        public void RemoveSubPage(BaseSubPage subPage)
		{
			if (subPage != null)
			{
				Children.Remove(subPage);
				subPage.Displayed = false;
				subPages.Remove(subPage);
				subPage.OnRemoved();
				subPage.ParentContainer = null;
			}
		}

		public async Task PresentSubPage(BaseSubPage subPage,
			SubPageTransition transition = SubPageTransition.SlideHorizontal)
		{
			CurrentSubPage?.OnDisappearing();

			// Start view at closed
			Rectangle layout;
			switch (transition)
			{
				case SubPageTransition.SlideHorizontal:
					// With SizeProportional, a width and height of 1 mean full size, while x and y
					// stay absolute. For example, x = Width starts the page just beyond the right
					// edge, and y = Height starts it just below the bottom.
					layout = new Rectangle(Width, 0, 1, 1);
					break;
				case SubPageTransition.SlideVertical:
					layout = new Rectangle(0, Height, 1, 1);
					break;
				default:
					layout = new Rectangle(0, 0, 1, 1);
					break;
			}

			subPage.ParentContainer = this;

			slideShadow.Color = Color.Black;

			Children.Add(subPage, layout, AbsoluteLayoutFlags.SizeProportional);
			subPages.Add(subPage);

			CurrentSubPageWillChange?.Invoke(subPage, GetTransitionDuration(transition));
			
			// Needs to be created each time to not cause a latent task result
			animationOutCompletion = new TaskCompletionSource<bool>();

            subPage.OnAppearing();

            switch (transition)
            {
				case SubPageTransition.None:
					animationOutCompletion.TrySetResult(true);
					break;
				case SubPageTransition.SlideHorizontal:
					{
						// Slides the page to x = 0 and keeps its current size.
						layout = new Rectangle(0, subPage.Y, subPage.Width, subPage.Height);

						slideShadow.Opacity = 0;
						slideShadow.IsVisible = true;
						RaiseChild(slideShadow);
						RaiseChild(subPage);

						await Task.WhenAll(subPage.LayoutTo(layout, SubViewSlideHorizontalTime, Easing.CubicInOut),
							slideShadow.FadeTo(SubViewShadowOpacity, SubViewSlideHorizontalTime, Easing.CubicInOut));

						// Resets the stored bounds to the origin at full proportional size,
						// because LayoutTo moves the view without changing its layout bounds.
						AbsoluteLayout.SetLayoutBounds(subPage, new Rectangle(0, 0, 1, 1));
					
					    // Pages with DimBackground keep the shadow at 0.25 opacity behind them
					    // after the slide.
					    if (!subPage.DimBackground)
					    {
					        slideShadow.IsVisible = false;
					    }

						animationOutCompletion.TrySetResult(true);
						break;
					}
				case SubPageTransition.SlideVertical:
					{
						subPage.Opacity = 0;

						slideShadow.IsVisible = true;
						slideShadow.Opacity = 0;
						RaiseChild(slideShadow);
						RaiseChild(subPage);

						layout = new Rectangle(subPage.X, 0, subPage.Width, subPage.Height);

						await Task.WhenAll(subPage.LayoutTo(layout, SubViewSlideVerticalTime, Easing.CubicInOut),
							subPage.FadeTo(1, SubViewSlideVerticalTime, Easing.CubicInOut),
							slideShadow.FadeTo(SubViewShadowOpacity, SubViewSlideHorizontalTime, Easing.Linear));
					
						AbsoluteLayout.SetLayoutBounds(subPage, new Rectangle(0, 0, 1, 1));
					    if (!subPage.DimBackground)
					    {
					        slideShadow.IsVisible = false;
					    }
						animationOutCompletion.TrySetResult(true);
						break;
					}
				case SubPageTransition.Fade:
					{

						subPage.Opacity = 0;
						await subPage.FadeTo(1, SubViewFadeTime, Easing.CubicInOut);
						animationOutCompletion.TrySetResult(true);
						break;
					}
			}

			subPage.Displayed = true;

            subPage.OnAppeared();

            CurrentSubPageChanged?.Invoke(subPage);
		}

		/// <summary>
		/// Duration in milliseconds passed to CurrentSubPageWillChange. For example,
		/// SlideHorizontal gives 350, and None or any other value gives 0.
		/// </summary>
		private uint GetTransitionDuration(SubPageTransition transition)
		{
			switch (transition)
			{
				case SubPageTransition.Fade:
					return SubViewFadeTime;
				case SubPageTransition.SlideHorizontal:
					return SubViewSlideHorizontalTime;
				case SubPageTransition.SlideVertical:
					return SubViewSlideVerticalTime;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Requires at least one page on the stack, because otherwise subPages.Insert gets index -1
		/// and throws. The new page goes directly under the top page in both Children and subPages,
		/// and stays hidden until a dismiss reveals it.
		/// </summary>
		public void AddSubPageBehindCurrent(BaseSubPage subPage)
		{
			subPage.ParentContainer = this;
			subPage.IsVisible = false;
			Children.Insert(Children.Count - 1, subPage);
			AbsoluteLayout.SetLayoutBounds(subPage, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(subPage, AbsoluteLayoutFlags.SizeProportional);
			subPages.Insert(subPages.Count - 1, subPage);
            subPage.OnAppearing();
			subPage.Displayed = true;
		}

		public async Task ShowToast(View toastView, int duration = DefaultToastDuration)
		{
			// The height of the navigation bar: the toolbar row of MainPage.xaml.
			var yPos = 50d;
			var toastWidth = 300;
			// The toast is 300 units wide and centred. For example, a Width of 400 gives xPos 50,
			// and a HeightRequest of 0 or less gives a height of 52.
			var toastHeight = toastView.HeightRequest <= 0 ? 52 : toastView.HeightRequest;
			var xPos = (Width - toastWidth) / 2;

			// Start view closed
			var layout = new Rectangle(xPos, 0, toastWidth, toastHeight);
			toastView.IsVisible = true;

			Children.Add(toastView, layout);

			// The toast slides from y 0 down to 50 + 30 = 80.
			layout = new Rectangle(xPos, yPos + ToastMargin.Y, toastWidth, toastHeight);
			// Animate show
			await toastView.LayoutTo(layout, (uint) (ToastSlideTime / ToastMargin.Y));

			await Task.Delay(duration);

			// Animate hide
			layout = new Rectangle(xPos, 0, toastWidth, toastHeight);
			var hideAnim = new Xamarin.Forms.Animation(d => toastView.LayoutTo(layout, 50), 0, 1, Easing.Linear);
			// The close animation is attached to this view under the name "toastClose" and runs
			// for 300 ms. Its finished callback removes the toast, so the returned task completes
			// before the toast is gone.
			hideAnim.Commit(this, "toastClose", 16, ToastSlideTime, Easing.Linear, (value, canceled) =>
			{
				Children.Remove(toastView);
			});
		}

		public async Task OnBackButton(bool nativeButton)
		{
			// The page's own handler runs first and returns true to allow dismissal. Even then,
			// the bottom page is never dismissed.
			if (CurrentSubPage != null && CurrentSubPage.OnBackButton(nativeButton) && subPages.Count > 1)
			{
				await DismissCurrentSubPage();
			}
		}

		/// <summary>
		/// Clears the stack and detaches every page, but leaves the views in Children.
		/// </summary>
		public void CleanUpSubViews()
		{
			if (CurrentSubPage != null)
			{
				CurrentSubPage.OnDisappearing();
				foreach (var subPage in subPages)
				{
					subPage.ParentContainer = null;
					subPage.OnRemoved();
					subPage.Displayed = false;
				}
				subPages.Clear();
			}
		}

		public async Task WaitForTransitionOut()
		{
			// Awaits whichever completion source is in place at the time of the call.
			await animationOutCompletion.Task;
		}

		//PiP
		public void OnEnterPip()
		{
			// Layout passes stop while picture-in-picture is active. OnExitPip turns them back on
			// and forces one layout pass.
			DisableLayout = true;
			CurrentSubPage?.OnDisappearing();
		}

		public void OnExitPip()
		{
			DisableLayout = false;
			ForceLayout();
			CurrentSubPage?.OnAppeared();
		}
	}
}
