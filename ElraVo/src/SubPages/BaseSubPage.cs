/*
 * Base for views hosted in a SubPageContainer, holding title, toolbar and back-button settings
 * plus virtual lifecycle hooks. OnAppearing replaces a TaskCompletionSource that OnAppeared
 * completes, so WaitForTransitionIn lets a subclass await the end of the current showing. For
 * that, OnAppearing must run before OnAppeared each time the page is shown. Dismiss only acts when
 * this page is its container's current, displayed page.
 */
using System.Threading.Tasks;
using ElraVo.Views;
using ElraVo.Localization;
using Xamarin.Forms;

namespace ElraVo.SubPages
{
    public abstract class BaseSubPage : ContentView
    {
        public bool Displayed { get; set; }
		public SubPageContainer? ParentContainer { get; set; }

		public string Title { get; set; } = "";

		public bool AllowNativeBackButton { get; protected set; } = true;
		public bool ShowToolbarBackButton { get; protected set; }
		public bool ShowToolbarCloseButton { get; protected set; }
		public bool ShowToolbarMenuButton { get; protected set; } = true;
		public bool ShowToolbarStimulationButton { get; protected set; } = true;
		public Color ToolbarColor { get; protected set; } = Color.White;
		public bool UseLightToolbarButtons { get; protected set; }
		/// <summary>
		/// Looked up in application resources when the page is constructed, so the key must exist
		/// by then or construction fails.
		/// </summary>
		public Style ToolbarTextStyle { get; protected set; } = (Style)Application.Current.Resources["ToolbarTitleLabelFont"];
		public bool DimBackground { get; protected set; }

        /// <summary>
        /// OneWayToSource with default false, so changes made on this page are pushed out to the
        /// binding source.
        /// </summary>
        private static readonly BindableProperty UseBottomSafeAreaiOSProperty =
            BindableProperty.Create(nameof(UseBottomSafeAreaiOS), typeof(bool), typeof(BaseSubPage), false, BindingMode.OneWayToSource,
                propertyChanged: UseBottomSafeAreaiOSPropertyChanged);

        private static void UseBottomSafeAreaiOSPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var page = (BaseSubPage)bindable;
            page.UseBottomSafeAreaiOS = (bool)newValue;
        }

        public bool UseBottomSafeAreaiOS
        {
            get { return (bool)GetValue(UseBottomSafeAreaiOSProperty); }
            set { SetValue(UseBottomSafeAreaiOSProperty, value); }
        }

        /// <summary>
        /// Starts as an uncompleted source, so waiting before the first OnAppearing still resolves
        /// at the next OnAppeared.
        /// </summary>
        private TaskCompletionSource<bool> animationCompletion = new TaskCompletionSource<bool>();

        public virtual void OnAppearing()
        {
            // A fresh source for each showing keeps WaitForTransitionIn from returning early
            // because of an earlier, already completed showing.
            animationCompletion = new TaskCompletionSource<bool>();

            UpdateBottomSafeAreaiOS();
        }

        public virtual void OnAppeared()
        {
            // Uses the runtime type name, so each subclass is tracked under its own class name.
            App.AppManager.TrackingManager.TrackScreenShown(GetType().Name);

            // TrySetResult does not throw if OnAppeared runs again without a new OnAppearing.
            animationCompletion.TrySetResult(true);
        }

        public virtual void OnDisappearing()
        {
        }

		public virtual void OnRemoved()
		{
		}

		/// <summary>
		/// The base returns true whether the press came from the native or the toolbar button;
		/// subclasses override it to answer differently.
		/// </summary>
		public virtual bool OnBackButton(bool nativeButton)
		{
			return true;
		}

		public virtual bool IsTreatmentSessionPage(string sessionId)
		{
			return false;
		}

		protected async Task Dismiss(SubPageTransition transition = SubPageTransition.SlideHorizontal)
		{
			// Does nothing when there is no container, another page is current, or this page is
			// not marked Displayed.
			if (ParentContainer?.CurrentSubPage != null
				&& ParentContainer.CurrentSubPage == this && Displayed)
			{
				await ParentContainer.DismissCurrentSubPage(transition);
			}
		}

		protected void RemoveFromParentContainer()
		{
			ParentContainer?.RemoveSubPage(this);
		}

		protected async Task WaitForTransitionIn()
		{
			await animationCompletion.Task;
		}

		public void UpdateBottomSafeAreaiOS()
		{
			if (UseBottomSafeAreaiOS && ParentContainer != null)
			{
				// Replaces the whole Padding with only a bottom inset equal to the container's iOS
				// safe-area bottom inset.
				Padding = new Thickness(0, 0, 0, ParentContainer.SafeAreaBottomInsetiOS);
			}
		}
    }
}
