/*
 * Content view that stands in for a session cell, with no behavior beyond loading its XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.Views
{
    public partial class SessionCellPlaceholder : ContentView
    {
        public SessionCellPlaceholder()
        {
            InitializeComponent();
        }
    }
}
