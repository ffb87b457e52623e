/*
 * Chooses a cell template for each schedule list item. Period view models get the period cell and
 * week view models get the week cell.
 */
using ElraVo.ViewModels;

using System;

using Xamarin.Forms;

namespace ElraVo.Views
{
	public class StimulationScheduleTemplateSelector : DataTemplateSelector
	{
		readonly DataTemplate periodDataTemplate;
		readonly DataTemplate weekDataTemplate;

		public StimulationScheduleTemplateSelector()
		{
			// Both templates are created once here and returned for every matching item.
			periodDataTemplate = new DataTemplate(typeof(StimulationSchedulePeriodCell));

			weekDataTemplate = new DataTemplate(typeof(StimulationScheduleWeekCell));
		}

		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			// For any other item type, the exception carries that type's name as its message.
			return item switch
			{
				StimulationSchedulePeriodViewModel _ => periodDataTemplate,
				StimulationScheduleWeekViewModel _ => weekDataTemplate,
				_ => throw new ArgumentOutOfRangeException(item.GetType().ToString()),
			};
		}
	}
}
