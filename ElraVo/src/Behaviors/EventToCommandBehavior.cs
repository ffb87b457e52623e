using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace ElraVo.Behaviors
{
    /// <summary>
    /// Runs Command whenever the attached view raises the event named by EventName (an
    /// EventHandler event, such as a button's Clicked).
    /// </summary>
    public class EventToCommandBehavior : BehaviorBase<View>
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create("EventName", typeof(string), typeof(EventToCommandBehavior), null);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(EventToCommandBehavior), null);

        public string EventName
        {
            get { return (string)GetValue(EventNameProperty); }
            set { SetValue(EventNameProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        EventInfo eventInfo;
        Delegate eventHandler;

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);

            // XAML sets EventName before the behavior is added to the view, so it is known here.
            eventInfo = bindable.GetType().GetRuntimeEvent(EventName);
            eventHandler = new EventHandler(OnEvent);
            eventInfo.AddEventHandler(bindable, eventHandler);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            eventInfo?.RemoveEventHandler(bindable, eventHandler);
            eventInfo = null;
            base.OnDetachingFrom(bindable);
        }

        void OnEvent(object sender, EventArgs e)
        {
            if (Command != null && Command.CanExecute(null))
            {
                Command.Execute(null);
            }
        }
    }
}
