/*
 * Extends Editor with a bindable boolean KeepFocus flag, held in a BindableProperty that defaults
 * to true and binds one way.
 */
using Xamarin.Forms;
namespace ElraVo.Views
{
    public class KeepFocusEditor : Editor
    {
        public KeepFocusEditor()
        {
        }

        /// <summary>
        /// Reads and writes go through the bindable property store, so an editor that never sets it
        /// returns the registered default of true.
        /// </summary>
        public bool KeepFocus
        {
            get { return (bool)GetValue(KeepFocusProperty); }
            set { SetValue(KeepFocusProperty, value); }
        }

        private static void KeepFocusPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((KeepFocusEditor)bindable).KeepFocus = (bool)newValue;
        }

        private static readonly BindableProperty KeepFocusProperty = BindableProperty.Create(propertyName: "KeepFocus", returnType: typeof(bool), declaringType: typeof(KeepFocusEditor), defaultValue: true, defaultBindingMode: BindingMode.OneWay, propertyChanged: KeepFocusPropertyChanged);
    }
}
