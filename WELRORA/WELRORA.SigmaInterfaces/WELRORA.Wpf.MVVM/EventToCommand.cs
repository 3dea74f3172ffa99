using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace WELRORA.Wpf.MVVM
{
    /// <summary>
    /// Runs a command when an event of an element is raised, passing the event arguments as the
    /// command parameter, e.g. EventName="PreviewMouseRightButtonDown" for a command that reads
    /// MouseButtonEventArgs. One event per element.
    /// </summary>
    public static class EventToCommand
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(EventToCommand));

        public static readonly DependencyProperty EventNameProperty =
            DependencyProperty.RegisterAttached("EventName", typeof(string), typeof(EventToCommand), new PropertyMetadata(null, OnEventNameChanged));

        public static ICommand GetCommand(DependencyObject element) => (ICommand)element.GetValue(CommandProperty);

        public static void SetCommand(DependencyObject element, ICommand value) => element.SetValue(CommandProperty, value);

        public static string GetEventName(DependencyObject element) => (string)element.GetValue(EventNameProperty);

        public static void SetEventName(DependencyObject element, string value) => element.SetValue(EventNameProperty, value);

        private static void OnEventNameChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            EventInfo eventinfo = e.NewValue is string name ? element.GetType().GetEvent(name) : null;
            if (eventinfo == null)
            {
                return;
            }
            MethodInfo raise = typeof(Forwarder).GetMethod(nameof(Forwarder.Raise));
            eventinfo.AddEventHandler(element, Delegate.CreateDelegate(eventinfo.EventHandlerType, new Forwarder(element), raise));
        }

        /// <summary>
        /// Handler bound to one element; reads the command when the event is raised, so a command
        /// bound later is still used.
        /// </summary>
        private sealed class Forwarder
        {
            private readonly DependencyObject _element;

            public Forwarder(DependencyObject element)
            {
                _element = element;
            }

            public void Raise(object sender, EventArgs args)
            {
                ICommand command = GetCommand(_element);
                if (command != null && command.CanExecute(args))
                {
                    command.Execute(args);
                }
            }
        }
    }
}
