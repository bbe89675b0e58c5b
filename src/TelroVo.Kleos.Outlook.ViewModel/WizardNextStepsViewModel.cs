/*
 * Runs follow-up pages one at a time: setting ViewModels shows the first, each page gets this
 * page's mail and a callback, and each saved or skipped outcome moves on to the next page. After
 * the last page, or on Close, the callbacks are cleared, a MultipleEntityEvent carries a copy of
 * the outcomes and the wizard goes back. NumberOfSteps is set on its own and only feeds the step
 * text.
 */
using System;
using System.Collections.Generic;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.ViewModel.Events;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// The further steps after a filing, one page after the other (an activity, an appointment, a
    /// task); each can be saved or skipped, and at the end the menu hears which were saved.
    /// </summary>
    public class WizardNextStepsViewModel : PageViewModelBase, IWizardNextStepsViewModel
    {
        /// <summary>
        /// Keyed by the page's class name, so two pages of one class share an entry and the later
        /// outcome wins.
        /// </summary>
        private readonly Dictionary<string, bool> _savedEntity = new Dictionary<string, bool>();
        private int _numberOfSteps;
        private List<IViewModel> _viewModels = new List<IViewModel>();
        private int _currentStep;
        private IViewModel _currentViewModel;

        public WizardNextStepsViewModel(IMessageBroker messageBroker, ILocalizationService localizationService, INavigationService navigationService, IEnviromentViewModel environment, IWindowService windowService = null)
            : base(messageBroker, navigationService, localizationService, environment, windowService)
        {
            SkipCommand = new DelegateCommand(() => StepDone(false));
            CloseCommand = new DelegateCommand(End);
        }

        public int NumberOfSteps
        {
            get { return _numberOfSteps; }
            set
            {
                if (SetProperty(ref _numberOfSteps, value))
                {
                    OnPropertyChanged(nameof(StepDescription));
                }
            }
        }

        /// <summary>
        /// The pages of the steps, in their order.
        /// </summary>
        public List<IViewModel> ViewModels
        {
            get { return _viewModels; }
            set
            {
                // Null is stored as an empty list, and any change restarts at the first step.
                if (SetProperty(ref _viewModels, value ?? new List<IViewModel>()))
                {
                    ShowStep(0);
                }
            }
        }

        public IViewModel CurrentViewModel
        {
            get { return _currentViewModel; }
            set { SetProperty(ref _currentViewModel, value); }
        }

        /// <summary>
        /// "Step n of m".
        /// </summary>
        public string StepDescription
        {
            get
            {
                var text = Localize("WizardNextSteps_StepOf", "Step {0} of {1}");
                if (!text.Contains("{1}"))
                {
                    text += " {0}/{1}";
                }
                // With NumberOfSteps 3 and _currentStep 1 this gives "Step 2 of 3"; a localized
                // text without "{1}" gets " {0}/{1}" appended so that both numbers appear.
                return string.Format(text, Math.Min(_currentStep + 1, Math.Max(NumberOfSteps, 1)), NumberOfSteps);
            }
        }

        public DelegateCommand SkipCommand { get; }

        public DelegateCommand CloseCommand { get; }

        private void ShowStep(int index)
        {
            _currentStep = index;
            var step = index < _viewModels.Count ? _viewModels[index] : null;
            if (step != null)
            {
                // A page that already has a mail keeps it.
                if (step.MailItem == null)
                {
                    step.MailItem = MailItem;
                }
                // The page reports saved (true) or not saved (false) through this callback, which
                // records the outcome and advances.
                step.Action = StepDone;
            }
            CurrentViewModel = step;
            (step as IUserInterfaceObserver)?.OnDataLoaded();
            OnPropertyChanged(nameof(StepDescription));
        }

        private void StepDone(bool saved)
        {
            var step = CurrentViewModel;
            if (step == null)
            {
                return;
            }

            _savedEntity[step.GetType().Name] = saved;
            if (_currentStep + 1 < _viewModels.Count)
            {
                ShowStep(_currentStep + 1);
            }
            else
            {
                End();
            }
        }

        private void End()
        {
            // Pages lose the callback so that none can drive the wizard after it ends; with
            // CurrentViewModel null, a late StepDone also returns at once.
            foreach (var step in _viewModels)
            {
                step.Action = null;
            }
            CurrentViewModel = null;
            // Listeners get a copy, and _savedEntity itself is not cleared.
            MessageBroker?.Publish<MultipleEntityEvent, MultipleEntityEventArgs>(new MultipleEntityEventArgs { SavedEntity = new Dictionary<string, bool>(_savedEntity) });
            GoBack();
        }
    }
}
