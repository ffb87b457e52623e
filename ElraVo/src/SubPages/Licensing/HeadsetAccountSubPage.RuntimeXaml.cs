/*
 * Builds the page's visual tree from its XAML markup at runtime, then looks up each named element
 * and stores it in the matching field so the rest of the class can use the controls. The lookups
 * depend on the tree being loaded first.
 */
using Newtonsoft.Json;
using Plugin.StoreReview;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages.Licensing {
	public partial class HeadsetAccountSubPage : BaseSubPage {
		private void __InitComponentRuntime() {
			// Must run before any FindByName call, because the name scope those lookups search is
			// only filled while the XAML is loaded.
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::ElraVo.SubPages.Licensing.HeadsetAccountSubPage));
			// Each lookup is by name in this page's scope; a name absent from the markup leaves
			// its field null.
			SubscriptionPausedFrame = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "SubscriptionPausedFrame");
			TooManyMembersFrame = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "TooManyMembersFrame");
			ActivationCodeFrame = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "ActivationCodeFrame");
			ActivationCodeLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "ActivationCodeLabel");
			PlanFrame = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "PlanFrame");
			PlanLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "PlanLabel");
			ManagePaymentMethodLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "ManagePaymentMethodLabel");
			MembersFrame = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "MembersFrame");
			MembersList = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "MembersList");
			// The requested type here is the app's own button view rather than a stock
			// Xamarin.Forms control.
			AddMemberButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::ElraVo.Views.LargeButton>(this, "AddMemberButton");
			OrderPadsFrame = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "OrderPadsFrame");
		}
	}
}
