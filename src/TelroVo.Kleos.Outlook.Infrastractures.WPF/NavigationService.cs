using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using TelroVo.Kleos.Outlook.Infrastractures.WPF.Helpers;
using Unity;
using Unity.Resolution;

namespace TelroVo.Kleos.Outlook.Infrastractures.WPF
{
    /// <summary>
    /// Shows view models in a frame (a shell) and keeps the history to go back to. The view models are made by
    /// the Unity container; they receive this navigation service, so the pages they open go to the same frame.
    /// </summary>
    public class NavigationService : INavigationService
    {
        private readonly IUnityContainer _container;
        private readonly Stack<IViewModel> _history = new Stack<IViewModel>();

        public NavigationService(IUnityContainer container)
        {
            _container = container;
        }

        public IFrame Frame { get; private set; }

        public IViewModel Current { get; private set; }

        public bool CanGoBack
        {
            get { return _history.Count > 0; }
        }

        public void Initialize(IFrame frame)
        {
            Frame = frame;
        }

        public void NavigateToViewModel<T>() where T : IViewModel
        {
            NavigateToViewModel<T, object>(null, NavigationMode.Push);
        }

        /// <summary>
        /// Shows a new view model of type T. A parameter that is a dictionary sets the view model's properties of
        /// the same names; any other parameter goes to its constructor.
        /// Push keeps the page shown in the history; Default does the same unless the new page is of the same type,
        /// which then replaces it; New and Overwrite start a new history, disposing the page shown and the pages
        /// of the history; DoNotNavigate changes nothing.
        /// Other modes only show the view model. The data of the new view model is loaded for New, Push, Default
        /// and Overwrite.
        /// </summary>
        public void NavigateToViewModel<T, Y>(Y parameter, NavigationMode navigationMode) where T : IViewModel where Y : class
        {
            if (Frame == null)
            {
                throw new InvalidOperationException("The navigation service has no frame: call Initialize first.");
            }

            if (navigationMode == NavigationMode.DoNotNavigate)
            {
                return;
            }

            T viewModel = Create<T, Y>(parameter);
            bool loadData = true;
            switch (navigationMode)
            {
                case NavigationMode.Push:
                    KeepCurrent();
                    break;
                case NavigationMode.Default:
                    if (Current != null && Current.GetType() != viewModel.GetType())
                    {
                        KeepCurrent();
                    }

                    break;
                case NavigationMode.New:
                case NavigationMode.Overwrite:
                    DropAll();
                    break;
                default:
                    loadData = false;
                    break;
            }

            Show(viewModel);
            if (loadData)
            {
                (viewModel as IUserInterfaceObserver)?.OnDataLoaded();
            }
        }

        /// <summary>
        /// A side shell with a navigation of its own, made in a child container for the given culture.
        /// </summary>
        public T GetSideShellViewModel<T>(CultureInfo cultureInfo) where T : ISideShellViewModel
        {
            IUnityContainer child = _container.CreateChildContainer();
            var sideNavigation = new NavigationService(child);
            child.RegisterInstance<INavigationService>(sideNavigation);

            T sideShell = child.Resolve<T>(new DependencyOverride(typeof(CultureInfo), cultureInfo));
            if (sideShell._navigationService == null)
            {
                sideShell._navigationService = sideNavigation;
            }

            return sideShell;
        }

        public void Back()
        {
            if (_history.Count > 0)
            {
                Show(_history.Pop());
            }
        }

        public void Clear()
        {
            _history.Clear();
        }

        private T Create<T, Y>(Y parameter) where T : IViewModel where Y : class
        {
            var navigationOverride = new DependencyOverride(typeof(INavigationService), this);
            var values = parameter as IDictionary<string, object>;
            if (parameter != null && values == null)
            {
                return _container.Resolve<T>(navigationOverride, new DependencyOverride(typeof(Y), parameter));
            }

            T viewModel = _container.Resolve<T>(navigationOverride);
            if (values != null)
            {
                foreach (KeyValuePair<string, object> value in values)
                {
                    PropertyInfo property = viewModel.GetType().GetPropertyCaseInsensitive(value.Key);
                    if (property != null && property.CanWrite)
                    {
                        property.SetValue(viewModel, value.Value, null);
                    }
                }
            }

            return viewModel;
        }

        /// <summary>
        /// The page shown and its history are left for good: they are disposed.
        /// </summary>
        private void DropAll()
        {
            (Current as IDisposable)?.Dispose();
            while (_history.Count > 0)
            {
                (_history.Pop() as IDisposable)?.Dispose();
            }
        }

        private void KeepCurrent()
        {
            if (Current != null)
            {
                _history.Push(Current);
            }
        }

        private void Show(IViewModel viewModel)
        {
            Current = viewModel;
            Frame.Content = viewModel;
        }
    }
}
