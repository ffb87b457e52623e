/*
 * Picks the cell layout for each item in the program overview list by matching the item's
 * view-model type against a fixed set of eight templates. The templates are built once when the
 * selector is created and handed back for every matching item, so the selector holds no per-item
 * state.
 */
using System;
using ElraVo.SubPages;
using ElraVo.ViewModels;
using Xamarin.Forms;

namespace ElraVo.Views.Cells.ProgramOverview
{
	public class ProgramOverviewTemplateSelector : DataTemplateSelector
	{
		/// <summary>
		/// Each template wraps a cell type and is returned as the same instance for every item of
		/// its view-model type.
		/// </summary>
		readonly DataTemplate sessionDataTemplate;
		readonly DataTemplate courseDataTemplate;
		readonly DataTemplate sessionPlaceholderDataTemplate;
		readonly DataTemplate courseRowPlaceholderDataTemplate;
		readonly DataTemplate stimulationSessionDataTemplate;
		readonly DataTemplate headerDataTemplate;
		readonly DataTemplate webBrowsingTemplate;
		readonly DataTemplate activationProgressTemplate;
		
		public ProgramOverviewTemplateSelector()
		{
			sessionDataTemplate = new DataTemplate(typeof(SessionCell));
			courseDataTemplate = new DataTemplate(typeof(CourseRow));
			sessionPlaceholderDataTemplate = new DataTemplate(typeof(SessionCellPlaceholder));
			courseRowPlaceholderDataTemplate = new DataTemplate(typeof(CourseRowPlaceholder));
			stimulationSessionDataTemplate = new DataTemplate(typeof(StimulationSessionCell));
			headerDataTemplate = new DataTemplate(typeof(ProgramOverviewHeader));
			webBrowsingTemplate = new DataTemplate(typeof(ProgramOverviewWebBrowsingCell));
			activationProgressTemplate = new DataTemplate(typeof(ActivationProgressCell));
		}

		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			// Arms are tested top to bottom and the first matching type wins; any other type
			// throws, with the type's full name passed as the parameter name.
			return item switch
			{
				SessionCellViewModel _ => sessionDataTemplate,
				CoursesRowViewModel _ => courseDataTemplate,
				CoursesRowPlaceholderViewModel _ => courseRowPlaceholderDataTemplate,
				SessionCellPlaceholderViewModel _ => sessionPlaceholderDataTemplate,
				StimulationSessionCellViewModel _ => stimulationSessionDataTemplate,
				ProgramOverviewHeaderViewModel _ => headerDataTemplate,
				ProgramOverviewWebBrowsingViewModel _ => webBrowsingTemplate,
				ActivationProgressViewModel _ => activationProgressTemplate,
				_ => throw new ArgumentOutOfRangeException(item.GetType().ToString())
			};
		}
	}
}
