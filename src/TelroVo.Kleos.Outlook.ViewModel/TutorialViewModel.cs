/*
 * Steps through the tutorial pages, one per OkCommand, starting at Start each time the page loads.
 * While loaded it publishes SeeTutorialEvent with Enabled false, and true on unloading, which the
 * shell uses to disable its tutorial command. On the last step, OkCommand records the installation
 * date if none is stored. It then goes to the start page when no user is signed in, or back
 * otherwise, matching the push from the shell.
 */
using System;
using System.Threading.Tasks;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.ViewModel.Events;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// The tutorial, step by step. It is shown on the first run (then the start page chooses again)
    /// and from the shell (then it goes back).
    /// </summary>
    public class TutorialViewModel : PageViewModelBase, ITutorialViewModel
    {
        private readonly ISettingsService _settingsService;
        private EnumTutorial _enumTutorial;

        public TutorialViewModel(ISettingsService settingsService, IMessageBroker messageBroker, INavigationService navigationService, ILocalizationService localizationService, IEnviromentViewModel environment)
            : base(messageBroker, navigationService, localizationService, environment)
        {
            _settingsService = settingsService;
            OkCommand = new DelegateCommand(Next);
        }

        public EnumTutorial EnumTutorial
        {
            get { return _enumTutorial; }
            set
            {
                // Title and CanStart depend on the step, so they are notified only when the step
                // really changes.
                if (SetProperty(ref _enumTutorial, value))
                {
                    OnPropertyChanged(nameof(CanStart));
                    OnPropertyChanged(nameof(Title));
                }
            }
        }

        /// <summary>
        /// Whether the last step is shown, from which the user starts working.
        /// </summary>
        public bool CanStart
        {
            get { return EnumTutorial == EnumTutorial.FilingGeneral; }
        }

        public string Title
        {
            get
            {
                switch (EnumTutorial)
                {
                    case EnumTutorial.Welcome:
                        return Localize("Tutorial_Welcome", "Welcome");
                    case EnumTutorial.Start:
                        return Localize("Tutorial_Start", "Getting started");
                    case EnumTutorial.Filing:
                        return Localize("Tutorial_Filing", "Filing");
                    default:
                        return Localize("Tutorial_FilingGeneral", "Filing in general");
                }
            }
        }

        public DelegateCommand OkCommand { get; }

        public override Task OnLoaded()
        {
            // Each load restarts at Start, whatever step was shown before.
            EnumTutorial = EnumTutorial.Start;
            MessageBroker?.Publish<SeeTutorialEvent, SeeTutorialEventArgs>(new SeeTutorialEventArgs { Enabled = false });
            return base.OnLoaded();
        }

        public override Task OnUnloaded()
        {
            MessageBroker?.Publish<SeeTutorialEvent, SeeTutorialEventArgs>(new SeeTutorialEventArgs { Enabled = true });
            return base.OnUnloaded();
        }

        private void Next()
        {
            if (EnumTutorial != EnumTutorial.FilingGeneral)
            {
                // Moves to the enum value numbered one higher; the last step never reaches this
                // line, so the value cannot pass FilingGeneral.
                EnumTutorial = EnumTutorial + 1;
                return;
            }

            // A missing setting, a non-DateTime value or the default DateTime all count as no
            // date; an existing date is never overwritten.
            if (!(_settingsService?.GetSettings("InstallationDate") is DateTime installationDate) || installationDate == default(DateTime))
            {
                _settingsService?.SaveSettings(DateTime.Now, "InstallationDate");
            }

            if (EnvironmentVM?.GetUserInfo() == null)
            {
                NavigateTo<IChoiceScenarioViewModel>();
            }
            else
            {
                // A signed-in user reached the tutorial through the shell's push, so Back returns
                // to the page they left.
                NavigationService?.Back();
            }
        }
    }
}
