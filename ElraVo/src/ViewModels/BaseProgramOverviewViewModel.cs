using System;
using System.Windows.Input;
using ElraVo.Models;
using Xamarin.Forms;

namespace ElraVo.ViewModels
{
    /// <summary>
    /// Base of the program overview cards. The cells bind ClickedCommand and ClosedCommand, which
    /// raise Clicked and Closed with the card itself as sender.
    /// </summary>
    public abstract class BaseProgramOverviewViewModel
    {
        public event EventHandler Clicked;
        public event EventHandler Closed;

        public ICommand ClickedCommand { get; }
        public ICommand ClosedCommand { get; }

        public virtual bool IsGrayedOut { get; set; }

        /// <summary>
        /// Null for cards that do not stand for a programme item, such as headers and placeholders.
        /// </summary>
        public virtual TreatmentProgramItemModel ProgramItem { get; }

        protected BaseProgramOverviewViewModel()
        {
            ClickedCommand = new Command(() => Clicked?.Invoke(this, EventArgs.Empty));
            ClosedCommand = new Command(() => Closed?.Invoke(this, EventArgs.Empty));
        }
    }
}
