using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.Commons.Views.Controls
{
    /// <summary>
    /// A content presenter that tells the view models it shows when they come and go: the outgoing
    /// content gets OnUnloaded, the incoming one gets the Dispatcher and then OnLoaded, both posted
    /// through the Dispatcher.
    /// </summary>
    public class CustomContentPresenter : ContentPresenter
    {
        static CustomContentPresenter()
        {
            ContentProperty.OverrideMetadata(typeof(CustomContentPresenter), new FrameworkPropertyMetadata(null, OnContentChanged));
        }

        public event DependencyPropertyChangedEventHandler ContentChanged;

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var presenter = (CustomContentPresenter)d;

            if (e.OldValue is IUserInterfaceObserver oldObserver)
            {
                presenter.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => oldObserver.OnUnloaded()));
            }

            if (e.NewValue is IUserInterfaceObserver newObserver)
            {
                newObserver.Dispatcher = presenter.Dispatcher;
                presenter.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => newObserver.OnLoaded()));
            }

            presenter.ContentChanged?.Invoke(presenter, e);
        }
    }
}
