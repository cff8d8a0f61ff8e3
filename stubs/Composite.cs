// Stand-in for the composite application library (Microsoft.Practices.Composite.*), which no
// registry serves: the event aggregator, its events and the delegate command, with the members
// that the plug-in and the host stand-in call.
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace Microsoft.Practices.Composite.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : new();
    }

    /// <summary>
    /// Gives one event instance per event type, so publishers and subscribers meet on it.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, object> events = new Dictionary<Type, object>();

        public TEventType GetEvent<TEventType>() where TEventType : new()
        {
            object result;
            if (!events.TryGetValue(typeof(TEventType), out result))
            {
                result = new TEventType();
                events[typeof(TEventType)] = result;
            }
            return (TEventType)result;
        }
    }
}

namespace Microsoft.Practices.Composite.Presentation.Events
{
    /// <summary>
    /// Calls the subscribers at once, on the publisher's thread, so a subscriber can write into the
    /// payload before Publish returns.
    /// </summary>
    public class CompositePresentationEvent<TPayload>
    {
        private readonly List<Action<TPayload>> subscribers = new List<Action<TPayload>>();

        public void Subscribe(Action<TPayload> action)
        {
            subscribers.Add(action);
        }

        public void Publish(TPayload payload)
        {
            foreach (Action<TPayload> action in subscribers.ToArray())
            {
                action(payload);
            }
        }
    }
}

namespace Microsoft.Practices.Composite.Presentation.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> executeMethod;
        private readonly Func<T, bool> canExecuteMethod;

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            this.executeMethod = executeMethod;
            this.canExecuteMethod = canExecuteMethod;
        }

        /// <summary>
        /// WPF asks again whenever its input changes, so a button follows the active screen.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }

        public bool CanExecute(object parameter)
        {
            return canExecuteMethod((T)parameter);
        }

        public void Execute(object parameter)
        {
            executeMethod((T)parameter);
        }
    }
}
