/*
 * Attached ScrollTo property for ListView: setting an item scrolls the list to center that item
 * without animation, and other element types ignore the value.
 */
using System;
using Xamarin.Forms;

namespace ElraVo.Utils
{
    public class ListViewExtensions
    {
        public static BindableProperty ScrollToProperty = BindableProperty
           .CreateAttached("ScrollTo", typeof(object), typeof(Nullable), null, BindingMode.OneWay, null, HandleChanged);

        public static object GetScrollTo(BindableObject view)
        {
            return view.GetValue(ScrollToProperty);
        }

        public static void SetScrollTo(BindableObject view, object cmd)
        {
            view.SetValue(ScrollToProperty, cmd);
        }

        /// <summary>
        /// Fires only when the value changes, so setting the same item twice scrolls once.
        /// </summary>
        static void HandleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as ListView)?.ScrollTo(newValue, ScrollToPosition.Center, false);
        }
    }
}
