// Stand-in for the Microsoft.Xaml.Behaviors.Wpf package: only the three types MainNPWindow.xaml
// uses (Interaction.Triggers, EventTrigger, ChangePropertyAction). On the named event of the
// element, each action sets the named property of its target.
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]

namespace Microsoft.Xaml.Behaviors
{
    public static class Interaction
    {
        // Registered under another name so that XAML goes through GetTriggers.
        private static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction));

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            TriggerCollection triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection(obj);
                obj.SetValue(TriggersProperty, triggers);
            }
            return triggers;
        }
    }

    public class TriggerCollection : FreezableCollection<EventTrigger>
    {
        private readonly DependencyObject owner;

        internal TriggerCollection(DependencyObject owner)
        {
            this.owner = owner;
            ((INotifyCollectionChanged)this).CollectionChanged += (s, e) =>
            {
                // Only added triggers are handled here, so a removed trigger stays hooked to its
                // event. The library detaches triggers removed from the collection.
                if (e.NewItems != null)
                    foreach (EventTrigger trigger in e.NewItems)
                        trigger.Attach(owner);
            };
        }

        protected override Freezable CreateInstanceCore()
        {
            return new TriggerCollection(owner);
        }
    }

    [ContentProperty("Actions")]
    public class EventTrigger : Freezable
    {
        public EventTrigger()
        {
            Actions = new FreezableCollection<ChangePropertyAction>();
        }

        public string EventName { get; set; }
        public FreezableCollection<ChangePropertyAction> Actions { get; private set; }

        internal void Attach(DependencyObject owner)
        {
            EventInfo eventInfo = owner.GetType().GetEvent(EventName);
            if (eventInfo == null)
                return;
            MethodInfo invoke = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);
            Delegate handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, invoke);
            eventInfo.AddEventHandler(owner, handler);
            foreach (ChangePropertyAction action in Actions)
                action.Owner = owner;
        }

        private void OnEvent(object sender, EventArgs e)
        {
            foreach (ChangePropertyAction action in Actions)
                action.Invoke();
        }

        protected override Freezable CreateInstanceCore()
        {
            return new EventTrigger();
        }
    }

    public class ChangePropertyAction : Freezable
    {
        public static readonly DependencyProperty TargetObjectProperty =
            DependencyProperty.Register("TargetObject", typeof(object), typeof(ChangePropertyAction));

        public object TargetObject
        {
            get { return GetValue(TargetObjectProperty); }
            set { SetValue(TargetObjectProperty, value); }
        }

        public string PropertyName { get; set; }
        public object Value { get; set; }
        internal DependencyObject Owner { get; set; }

        internal void Invoke()
        {
            object target = TargetObject ?? Owner;
            PropertyInfo property = target?.GetType().GetProperty(PropertyName);
            // A property name the target lacks makes this stub do nothing, whereas the library's
            // ChangePropertyAction throws an ArgumentException.
            if (property == null)
                return;
            object value = Value;
            if (value is string text && property.PropertyType != typeof(string))
                value = TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(text);
            property.SetValue(target, value);
        }

        protected override Freezable CreateInstanceCore()
        {
            return new ChangePropertyAction();
        }
    }
}
