/*
 * Defines the entries of the main menu. Each item pairs a localized title and an icon with either
 * a sub-page type to open or an async action to run. String paths are converted implicitly to
 * ImageSource. The two static lists build the item sets for each platform, and they differ only in
 * the activity charts page type.
 */
using System;
using System.Collections.Generic;
using ElraVo.Localization;
using ElraVo.SubPages;
using ElraVo.Utils;
using Xamarin.Forms;

namespace ElraVo.Views
{
	public class MainMenuItem
	{
		public const int HEIGHT = 61;

		/// <summary>
		/// Used for entries that open a page; Action stays null for these items.
		/// </summary>
		private MainMenuItem(string title, ImageSource imageSource, Type subPageType)
		{
			Title = title;
			ImageSource = imageSource;
			SubPageType = subPageType;
		}

		/// <summary>
		/// Used for entries that run code instead of opening a page; SubPageType stays null for
		/// these items.
		/// </summary>
		private MainMenuItem(string title, ImageSource imageSource, Action action)
		{
			Title = title;
			ImageSource = imageSource;
			Action = action;
		}

		public ImageSource ImageSource { get; }

		public string Title { get; }

		Type subPageType;

		public Type SubPageType
		{
			get => subPageType;
			
			private set
			{
				subPageType = value;

				_ = value != null;
			}
		}

		public Action Action { get; }

		/// <summary>
		/// Each read builds a new list with new items. A caller holding an earlier list sees no
		/// later change, and items from two reads never compare equal by reference. The shop entry
		/// runs BrowserUtils.OpenAsync inside ExitWarning.ExecuteWithExitWarning.
		/// </summary>
		public static List<MainMenuItem> MainMenuItemsiOS => new ()
		{
			new (Lang.MainMenuItem_Your_treatment, "resource://ElraVo.Resources.home_icon.svg", typeof(ProgramOverviewSubPage)),
		
			new (Lang.MainMenuItem_Profile, "resource://ElraVo.Resources.profile_icon.svg", typeof(ProfileSubPage)),
			
			new (Lang.MainMenuItem_YourClinic, "resource://ElraVo.Resources.clinic_icon.svg", typeof(ClinicianSubPage)),
			
			new (Lang.MainMenuItem_StimulationSchedule, "resource://ElraVo.Resources.stimulation_icon.svg", typeof(StimulationScheduleSubPage)),

			new (Lang.Menu_Shop, "resource://ElraVo.Resources.shop_icon.svg", async () =>  await ExitWarning.ExecuteWithExitWarning(
				() => BrowserUtils.OpenAsync(Lang.WebsiteShopUrl + "/?utm_source=flow_app&utm_medium=app&utm_campaign=App_mainmenu"), false, true)),
			
			new (Lang.MainMenuItem_Activity_charts, "resource://ElraVo.Resources.activity_charts_icon.svg", typeof(ActivityChartsSubPageIos)),
			
			new (Lang.MainMenuItem_Settings, "resource://ElraVo.Resources.settings_icon.svg", typeof(SettingsSubPage))	
		};

		/// <summary>
		/// Same entries in the same order as the iOS list, except that the activity charts entry
		/// opens the Android page type.
		/// </summary>
		public static List<MainMenuItem> MainMenuItemsAndroid => new()
		{
			new (Lang.MainMenuItem_Your_treatment, "resource://ElraVo.Resources.home_icon.svg", typeof(ProgramOverviewSubPage)),
		
			new (Lang.MainMenuItem_Profile, "resource://ElraVo.Resources.profile_icon.svg", typeof(ProfileSubPage)),
			
			new (Lang.MainMenuItem_YourClinic, "resource://ElraVo.Resources.clinic_icon.svg", typeof(ClinicianSubPage)),

			new (Lang.MainMenuItem_StimulationSchedule, "resource://ElraVo.Resources.stimulation_icon.svg", typeof(StimulationScheduleSubPage)),

			new (Lang.Menu_Shop, "resource://ElraVo.Resources.shop_icon.svg", async () => await ExitWarning.ExecuteWithExitWarning(
				() => BrowserUtils.OpenAsync(Lang.WebsiteShopUrl + "/?utm_source=flow_app&utm_medium=app&utm_campaign=App_mainmenu"), false, true)),

			new (Lang.MainMenuItem_Activity_charts, "resource://ElraVo.Resources.activity_charts_icon.svg", typeof(ActivityChartsSubPageAndroid)),

			new (Lang.MainMenuItem_Settings, "resource://ElraVo.Resources.settings_icon.svg", typeof(SettingsSubPage))
		};
	}
}
