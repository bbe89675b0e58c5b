/*
 * Runs a template compile as a question-and-answer loop with the mail pattern service.
 * OnDataLoaded starts it from Template and SelectedId, and each result goes through Show. While
 * the result is not Terminated, Show turns the server's pending requests into
 * RequestInfoViewModels for the user to fill. Once it is Terminated, Show publishes
 * BuildCompletedEvent on success or reports an error, then goes back. OkCommand sends the answers
 * through Answer, which reuses the same MailItemTemplateInfo, so the loop repeats until the server
 * terminates it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.ViewModel.Events;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// Compiles a mail from the template chosen: the server asks its questions, the user answers
    /// them, and the compiled mail goes to the new mail.
    /// </summary>
    public class WizardCreateMailViewModel : PageViewModelBase, IWizardCreateMailViewModel
    {
        private readonly IMailPatternService _mailPatternService;
        private TemplateInfo _template;
        private int _selectedId;
        private MailItemWizardInfo _mailItemTemplateInfo;
        private List<RequestInfoViewModel> _requestsInfoViewModel = new List<RequestInfoViewModel>();

        public WizardCreateMailViewModel(IMessageBroker messageBroker, IStatePersister statePersister, IMailPatternService mailPatternService, INavigationService navigationService, ILocalizationService localizationService, IEnviromentViewModel environment)
            : base(messageBroker, navigationService, localizationService, environment)
        {
            _mailPatternService = mailPatternService;
            CancelCommand = new DelegateCommand(() => NavigationService?.Back());
            OkCommand = new DelegateCommand(() => RunAsync(Answer));
        }

        public TemplateInfo Template
        {
            get { return _template; }
            set { SetProperty(ref _template, value); }
        }

        /// <summary>
        /// The case the mail is written for.
        /// </summary>
        public int SelectedId
        {
            get { return _selectedId; }
            set { SetProperty(ref _selectedId, value); }
        }

        public MailItemWizardInfo MailItemTemplateInfo
        {
            get { return _mailItemTemplateInfo; }
            set { SetProperty(ref _mailItemTemplateInfo, value); }
        }

        public List<RequestInfoViewModel> RequestsInfoViewModel
        {
            get { return _requestsInfoViewModel; }
            set { SetProperty(ref _requestsInfoViewModel, value); }
        }

        public DelegateCommand CancelCommand { get; }

        public DelegateCommand OkCommand { get; }

        public override async Task OnDataLoaded()
        {
            // Nothing is compiled without a service or a template, so the page stays empty.
            if (_mailPatternService == null || Template == null)
            {
                return;
            }

            try
            {
                MailItemWizardInfo compiled = null;
                // The result is captured by the lambda passed to RunBusy and shown after it
                // completes; the third argument is the negation of Template.IsLocal.
                await RunBusy(async () => compiled = await _mailPatternService.CompileDocument(Template.Id, SelectedId, !Template.IsLocal, CancellationToken));
                Show(compiled);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                // Cancellation is ignored above; every other failure is reported.
                ReportError(exception);
            }
        }

        /// <summary>
        /// Sends the answers; the server asks further questions or returns the mail.
        /// </summary>
        private async Task Answer()
        {
            // Nothing is sent while any answer has errors, e.g. one invalid field among three, and
            // nothing once Show has cleared MailItemTemplateInfo after a null result.
            if (_mailPatternService == null || MailItemTemplateInfo == null || RequestsInfoViewModel.Any(x => x.HasErrors))
            {
                return;
            }

            // The answers are written, in list order, into the same object that is sent back,
            // replacing its previous requests.
            MailItemTemplateInfo.TemplateInfoRequests = RequestsInfoViewModel.Select(x => x.GetInnerObject()).ToList();
            MailItemWizardInfo compiled = null;
            await RunBusy(async () => compiled = await _mailPatternService.CompileDocument(MailItemTemplateInfo, CancellationToken));
            Show(compiled);
        }

        private void Show(MailItemWizardInfo compiled)
        {
            // Stored even when null, which makes later Answer calls return without sending.
            MailItemTemplateInfo = compiled;
            if (compiled == null)
            {
                return;
            }

            if (!compiled.Terminated)
            {
                var tooltip = Localize("Content_ToolTip");
                // A null request list gives an empty form; every request gets the same tooltip
                // text.
                RequestsInfoViewModel = (compiled.TemplateInfoRequests ?? new List<TemplateRequestInfo>())
                    .Select(x => new RequestInfoViewModel(x, tooltip))
                    .ToList();
                return;
            }

            if (compiled.Succeded)
            {
                MessageBroker?.Publish<BuildCompletedEvent, BuildCompletedEventArgs>(new BuildCompletedEventArgs { MailItemInfo = compiled });
            }
            else
            {
                ReportError(new InvalidOperationException(Localize("KeyTemplateCompileFailed", "The mail could not be written from the template.")));
            }
            // Reached only once compiling is terminated, whether it succeeded or not; an
            // unfinished result returns above and keeps the page open for the next answers.
            NavigationService?.Back();
        }
    }
}
