// Stand-in for Caliburn.Micro (not served by NuGet here): only what ScanService calls.
// The window manager finds the XxxView window for an XxxViewModel, sets its DataContext, runs the view model's method
// when the button named like it is clicked, takes the title from DisplayName and applies the settings to the window.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Caliburn.Micro
{
    public abstract class BootstrapperBase
    {
        private readonly bool _useApplication;

        protected BootstrapperBase(bool useApplication)
        {
            _useApplication = useApplication;
        }

        protected void StartRuntime()
        {
            Configure();
            if (_useApplication)
            {
                Application.Current.Startup += OnStartup;
            }
        }

        protected abstract void Configure();

        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
        }

        protected abstract object GetInstance(Type service, string key);

        protected void DisplayRootViewFor<TViewModel>()
        {
            ((IWindowManager)GetInstance(typeof(IWindowManager), null)).ShowWindow(GetInstance(typeof(TViewModel), null));
        }
    }

    public interface IWindowManager
    {
        void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null);

        bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }

    public class WindowManager : IWindowManager
    {
        /// <summary>
        /// The context argument is ignored in this stub; Caliburn.Micro uses it to choose between
        /// several views for one view model.
        /// </summary>
        public void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            CreateWindow(rootModel, settings).Show();
        }

        public bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            return CreateWindow(rootModel, settings).ShowDialog();
        }

        private static Window CreateWindow(object rootModel, IDictionary<string, object> settings)
        {
            var modelType = rootModel.GetType();
            var viewType = modelType.Assembly.GetType(modelType.FullName.Replace("ViewModel", "View"), true);
            var window = (Window)Activator.CreateInstance(viewType);
            window.DataContext = rootModel;
            if (rootModel is Screen screen)
            {
                window.Title = screen.DisplayName;
            }

            foreach (var method in modelType.GetMethods().Where(m => m.DeclaringType == modelType && m.GetParameters().Length == 0))
            {
                if (window.FindName(method.Name) is ButtonBase button)
                {
                    button.Click += (sender, e) => method.Invoke(rootModel, null);
                }
            }

            foreach (var setting in settings ?? new Dictionary<string, object>())
            {
                viewType.GetProperty(setting.Key).SetValue(window, setting.Value);
            }

            return window;
        }
    }

    public interface IEventAggregator
    {
        void Subscribe(object subscriber);
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly List<WeakReference> _subscribers = new List<WeakReference>();

        /// <summary>
        /// This stub only records subscribers and never delivers anything to them; Caliburn.Micro's
        /// aggregator also publishes messages to their handlers.
        /// </summary>
        public void Subscribe(object subscriber)
        {
            _subscribers.Add(new WeakReference(subscriber));
        }
    }

    public interface IObservableCollection<T> : IList<T>, INotifyCollectionChanged
    {
        void AddRange(IEnumerable<T> items);
    }

    public class BindableCollection<T> : ObservableCollection<T>, IObservableCollection<T>
    {
        public BindableCollection()
        {
        }

        public BindableCollection(IEnumerable<T> items) : base(items)
        {
        }

        /// <summary>
        /// This stub raises one Add notification per item; Caliburn.Micro's AddRange suspends
        /// notifications and raises a single Reset.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }
    }

    /// <summary>
    /// The event is never raised in this stub; Caliburn.Micro's version adds NotifyOfPropertyChange
    /// to raise it.
    /// </summary>
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
    }

    public class Screen : PropertyChangedBase
    {
        public string DisplayName { get; set; }
    }
}
