// Stand-in for Prism 2 (the Microsoft.Practices.Composite namespaces), which no registry serves:
// only the members that the File module and its start call.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Microsoft.Practices.Composite.Modularity
{
    public interface IModule
    {
        void Initialize();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ModuleAttribute : Attribute
    {
        public string ModuleName { get; set; }
    }
}

namespace Microsoft.Practices.Composite.Regions
{
    public interface IRegionManager
    {
        IRegionCollection Regions { get; }
    }

    public interface IRegionCollection
    {
        IRegion this[string regionName] { get; }
        void Add(IRegion region);
    }

    public interface IRegion
    {
        string Name { get; }
        void Add(object view, string viewName);
        object GetView(string viewName);
    }

    /// <summary>
    /// Holds the views added to it by name.
    /// </summary>
    public class Region : IRegion
    {
        private readonly Dictionary<string, object> views = new Dictionary<string, object>();

        public string Name { get; set; }

        public void Add(object view, string viewName)
        {
            views.Add(viewName, view);
        }

        public object GetView(string viewName)
        {
            return views[viewName];
        }
    }

    public class RegionManager : IRegionManager
    {
        private readonly RegionCollection regions = new RegionCollection();

        public IRegionCollection Regions
        {
            get { return regions; }
        }

        private class RegionCollection : IRegionCollection
        {
            private readonly Dictionary<string, IRegion> regions = new Dictionary<string, IRegion>();

            public IRegion this[string regionName]
            {
                get { return regions[regionName]; }
            }

            public void Add(IRegion region)
            {
                regions.Add(region.Name, region);
            }
        }
    }
}

namespace Microsoft.Practices.Composite.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : new();
    }

    /// <summary>
    /// Hands out one instance of each event type.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, object> events = new Dictionary<Type, object>();

        public TEventType GetEvent<TEventType>() where TEventType : new()
        {
            lock (events)
            {
                object found;
                if (!events.TryGetValue(typeof(TEventType), out found))
                {
                    found = new TEventType();
                    events.Add(typeof(TEventType), found);
                }
                return (TEventType)found;
            }
        }
    }
}

namespace Microsoft.Practices.Composite.Presentation.Events
{
    /// <summary>
    /// Publish calls every subscriber on the publisher's thread.
    /// </summary>
    public class CompositePresentationEvent<TPayload>
    {
        private readonly List<Action<TPayload>> subscribers = new List<Action<TPayload>>();

        public void Subscribe(Action<TPayload> action)
        {
            lock (subscribers)
            {
                subscribers.Add(action);
            }
        }

        public void Publish(TPayload payload)
        {
            Action<TPayload>[] current;
            lock (subscribers)
            {
                current = subscribers.ToArray();
            }
            foreach (Action<TPayload> action in current)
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

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return canExecuteMethod((T)parameter);
        }

        public void Execute(object parameter)
        {
            executeMethod((T)parameter);
        }

        /// <summary>
        /// May be called from any thread: the handlers, the buttons among them, run on the
        /// application's dispatcher.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            Dispatcher dispatcher = Application.Current != null ? Application.Current.Dispatcher : null;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(RaiseCanExecuteChanged));
                return;
            }
            EventHandler handler = CanExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
