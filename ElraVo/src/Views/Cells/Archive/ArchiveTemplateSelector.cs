/*
 * Picks the archive list cell template from each item's view model type: session view models get
 * the session cell and placeholder view models get the placeholder cell.
 */
using System;
using Xamarin.Forms;

namespace ElraVo.Views.Cells.Archive
{
    public class ArchiveTemplateSelector : DataTemplateSelector
    {
        readonly DataTemplate sessionDataTemplate, sessionPlaceholderDataTemplate;

        public ArchiveTemplateSelector()
        {
            this.sessionDataTemplate = new DataTemplate(typeof(ProgramOverview.SessionCell));
            this.sessionPlaceholderDataTemplate = new DataTemplate(typeof(SessionCellPlaceholder));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Both templates are created once in the constructor and shared by every item; any
            // other item type throws, naming that type.
            return item switch
            {
                ViewModels.SessionCellViewModel _ => this.sessionDataTemplate,
                ViewModels.SessionCellPlaceholderViewModel _ => this.sessionPlaceholderDataTemplate,
                _ => throw new ArgumentOutOfRangeException(item.GetType().ToString()),
            };
        }
    }
}
