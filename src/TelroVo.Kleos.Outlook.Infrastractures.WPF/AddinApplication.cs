using System;
using System.Collections.Generic;
using System.Globalization;
using TelroVo.Core.Outlook.Model;
using Unity;
using Unity.Resolution;

namespace TelroVo.Kleos.Outlook.Infrastractures.WPF
{
    /// <summary>
    /// The add-in as the view models see it: it makes a shell view model for each Outlook window (task pane or
    /// detached window), keeps track of them until their window goes, and reads the persisted state.
    /// </summary>
    public class AddinApplication : IAddinApplication
    {
        private readonly IUnityContainer _container;
        private readonly List<IShellViewModel> _shells = new List<IShellViewModel>();

        public AddinApplication(IUnityContainer container, IEnviromentViewModel environment)
        {
            _container = container;
            Enviroment = environment;
        }

        public IEnviromentViewModel Enviroment { get; }

        public CultureInfo CultureInfo { get; set; }

        public IShellViewModel GetAndTrackShellViewModel(CultureInfo cultureInfo, ISettingsService settingService, bool newInspetor = false, MailItemInfo mailItem = null)
        {
            return GetAndTrackShellViewModel(cultureInfo, settingService, null, newInspetor, mailItem);
        }

        /// <summary>
        /// Makes the shell of a window for the culture and settings given, tells it the mail shown and sends it to
        /// its start page (unless the add-in is disabled); a window service, when given, is registered for the
        /// pages that close their window.
        /// </summary>
        public IShellViewModel GetAndTrackShellViewModel(CultureInfo cultureInfo, ISettingsService settingService, IWindowService windowService, bool newInspetor = false, MailItemInfo mailItem = null, bool isAddinEnabled = true)
        {
            if (windowService != null)
            {
                _container.RegisterInstance<IWindowService>(windowService);
            }

            var shell = _container.Resolve<IShellViewModel>(new DependencyOverride(typeof(CultureInfo), cultureInfo));
            shell.SetServiceSettings(settingService);
            if (mailItem != null)
            {
                shell.NotifyMailItemChanged(mailItem);
            }

            shell.NavigateToStart(isAddinEnabled ? NavigationMode.Overwrite : NavigationMode.DoNotNavigate);

            lock (_shells)
            {
                _shells.Add(shell);
            }

            return shell;
        }

        /// <summary>
        /// Forgets the shell of a window that closed, and disposes its page, then the shell itself.
        /// </summary>
        public void UntrackShellViewModel(IShellViewModel viewModeltoUntrack)
        {
            lock (_shells)
            {
                _shells.Remove(viewModeltoUntrack);
            }

            (viewModeltoUntrack.Content as IDisposable)?.Dispose();
            viewModeltoUntrack.Dispose();
        }

        public T GestState<T>(string Key)
        {
            return _container.Resolve<IStatePersister>().Load<T>(Key);
        }
    }
}
