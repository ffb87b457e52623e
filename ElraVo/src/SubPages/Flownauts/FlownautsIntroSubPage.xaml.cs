/*
 * Shows a four-slide intro carousel whose position, `Carousel.SelectedIndex`, is the only state
 * the handlers share. Next moves forward one slide, and on the last slide it replaces this page in
 * its parent container with the invitation page. Back, whether on screen or native, moves back one
 * slide, and on the first slide it dismisses this page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElraVo.Views;
using PanCardView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages.Flownauts
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FlownautsIntroSubPage : BaseSubPage
	{
		/// <summary>
		/// This static list is shared by every instance, and its `Count` decides which slide counts
		/// as last.
		/// </summary>
		private static readonly List<ViewModels.ImageCarouselItemViewModel> CarouselItems = new List<ViewModels.ImageCarouselItemViewModel>
		{
			new ViewModels.ImageCarouselItemViewModel()
			{
				Caption = Localization.Lang.FlownautsIntro_Page1Heading,
				Text1 = Localization.Lang.FlownautsIntro_Page1Text1,
				Text2 = Localization.Lang.FlownautsIntro_Page1Text2,
				Image = "resource://ElraVo.Resources.flownauts_1.svg"
			},
			new ViewModels.ImageCarouselItemViewModel()
			{
				Caption = Localization.Lang.FlownautsIntro_Page2Heading,
				Text1 = Localization.Lang.FlownautsIntro_Page2Text,
				Image = "resource://ElraVo.Resources.flownauts_2.svg"
			},

			new ViewModels.ImageCarouselItemViewModel()
			{
				Caption = Localization.Lang.FlownautsIntro_Page3Heading,
				Text1 = Localization.Lang.FlownautsIntro_Page3Text,
				Image = "resource://ElraVo.Resources.flownauts_3.svg"
			},
			new ViewModels.ImageCarouselItemViewModel()
			{
				Caption = Localization.Lang.FlownautsIntro_Page4Heading,
				Text1 = Localization.Lang.FlownautsIntro_Page4Text,
				Image = "resource://ElraVo.Resources.flownauts_4.svg"
			}
		};

		public FlownautsIntroSubPage()
		{
			InitializeComponent();
			Title = Localization.Lang.FlownautsPage_Title;
			ShowToolbarMenuButton = false;
			ShowToolbarBackButton = false;
			AllowNativeBackButton = true;
			UseBottomSafeAreaiOS = true;

			Carousel.ItemsSource = CarouselItems;
		}

		/// <summary>
		/// The native back button runs the same logic as the on-screen back button.
		/// </summary>
		public override bool OnBackButton(bool nativeButton)
		{
			BackButton_Clicked(this, EventArgs.Empty);
			return false;
		}

		private async void NextButton_Clicked(object sender, EventArgs e)
		{
			// With four items, index 3 is last: Next there opens the invitation page, while at
			// indexes 0 to 2 it only advances.
			if (Carousel.SelectedIndex == CarouselItems.Count - 1)
				await GoToNextSection();
			else
				GoToNextPage();
		}

		private void GoToNextPage()
		{
			Carousel.SelectedIndex++;
		}

		private async Task GoToNextSection()
		{
			if (ParentContainer == null) return;
			// This is read before presenting, so the page removed afterwards is the one that was
			// current when Next was pressed.
			BaseSubPage currentSubPage = ParentContainer.CurrentSubPage;
			await ParentContainer.PresentSubPage(new FlownautsInvitationSubPage(), Views.SubPageTransition.SlideHorizontal);
			if (currentSubPage != null)
			{
				// `ParentContainer` is checked again because it is read after the await.
				ParentContainer?.RemoveSubPage(currentSubPage);
			}
		}

		private async void BackButton_Clicked(object sender, EventArgs e)
		{
			if (ParentContainer == null) return;
			// Without a container the method returns before this point, so even stepping back a
			// slide does nothing.
			if (Carousel.SelectedIndex > 0)
				Carousel.SelectedIndex--;
			else
				await ParentContainer.DismissCurrentSubPage(Views.SubPageTransition.SlideHorizontal);
		}
	}
}
