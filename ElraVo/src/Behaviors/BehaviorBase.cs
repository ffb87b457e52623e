/*
 * Generic Xamarin.Forms behavior base that records the element it is attached to and keeps the
 * behavior's own BindingContext equal to that element's. Bindings declared on a derived behavior
 * therefore resolve against the same view model as the element.
 */
using System;
using Xamarin.Forms;

namespace ElraVo.Behaviors
{
    public class BehaviorBase<T> : Behavior<T> where T : BindableObject
    {
        public T AssociatedObject { get; private set; }
        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedObject = bindable;

            if (bindable.BindingContext != null)
            {
                BindingContext = bindable.BindingContext;
            }

            // The subscription keeps BindingContext in step when the element's context changes
            // later; OnDetachingFrom removes it again.
            bindable.BindingContextChanged += OnBindingContextChanged;
        }

        protected override void OnDetachingFrom(T bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.BindingContextChanged -= OnBindingContextChanged;
            AssociatedObject = null;
        }

        void OnBindingContextChanged(object sender, EventArgs e)
        {
            OnBindingContextChanged();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // AssociatedObject is null before attaching and after detaching, so BindingContext
            // becomes null then instead of throwing.
            BindingContext = AssociatedObject?.BindingContext;
        }
    }
}
