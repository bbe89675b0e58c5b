/*
 * Asks the login service, under the busy indicator and the page's cancellation token, whether the
 * user may create documents, and writes the answer into the environment's user info, the flag that
 * ChoiceScenarioViewModel routes on. Depending on the answer it either navigates to
 * IChoiceScenarioViewModel or sets a localized refusal message. Cancellation ends the check
 * silently; any other exception goes to ReportError.
 */
using System;
using System.Threading.Tasks;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastructures.Services;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// Checks after the sign-in whether the user may create documents; an authorized user goes on
    /// to the start page, another one is told why filing is not possible.
    /// </summary>
    public class AuthorizationViewModel : PageViewModelBase, IAuthorizationViewModel
    {
        private readonly ILoginService _loginService;
        /// <summary>
        /// Starts as true, so the page reports no refusal before the check has answered; only a
        /// false answer turns it off.
        /// </summary>
        private bool _isAuthorized = true;
        private string _message;

        public AuthorizationViewModel(IMessageBroker messageBroker, ILocalizationService localizationService, INavigationService navigationService, IEnviromentViewModel environment, ILoginService loginService, IStatePersister statePersister, IWindowService windowService = null)
            : base(messageBroker, navigationService, localizationService, environment, windowService)
        {
            _loginService = loginService;
        }

        public bool IsAuthorized
        {
            get { return _isAuthorized; }
            set { SetProperty(ref _isAuthorized, value); }
        }

        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }

        public override async Task OnLoaded()
        {
            await base.OnLoaded();
            // Without a login service the check is skipped: no navigation, no message, and the
            // user info is left as it was.
            if (_loginService == null)
            {
                return;
            }

            try
            {
                var authorized = false;
                // The closure writes the service's answer into the local; if the call throws and
                // the exception reaches here, the catch below runs and neither the user info nor
                // IsAuthorized changes.
                await RunBusy(async () => authorized = await _loginService.IsAutorizedToCreateDocuments(CancellationToken));

                // With no environment or no user info the answer is not stored, but the page still
                // navigates or shows the message below.
                var userInfo = EnvironmentVM?.GetUserInfo();
                if (userInfo != null)
                {
                    userInfo.HasAuthorizionForDocuments = authorized;
                    EnvironmentVM.SetUserInfo(userInfo);
                }

                IsAuthorized = authorized;
                if (authorized)
                {
                    NavigateTo<IChoiceScenarioViewModel>();
                }
                else
                {
                    Message = Localize("KeyNotAuthorizedToCreateDocuments", "You are not allowed to create documents, so mails cannot be filed.");
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                // Other failures are reported; the page stays as it was, with IsAuthorized
                // unchanged.
                ReportError(exception);
            }
        }
    }
}
