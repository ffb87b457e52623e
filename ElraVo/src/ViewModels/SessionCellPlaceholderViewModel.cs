/*
 * Overview cell view model that adds no state or behavior beyond its base class.
 */
namespace ElraVo.ViewModels
{
    public class SessionCellPlaceholderViewModel : BaseProgramOverviewViewModel
    {
        #region Constructors

        public SessionCellPlaceholderViewModel()
        {
            
        }
        #endregion
    }
}
