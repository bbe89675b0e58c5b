/*
 * Builds one Unity container at start and the AddinApplication that makes shells from it, and lets
 * both go again in DisposeServices. CreateServices has to run first: until then CreateShell
 * returns null and panes stay empty. Each Outlook window's shell is made from the container,
 * stored in _shells under the window's Guid, and released by that Guid, which untracks and
 * disposes it. WrapMail binds a page-side mail to an Outlook MailItem through one MailHelper.
 * Edits, sending, closing, pane visibility and user-property changes made by the pages therefore
 * reach the Outlook item.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using TelroVo.Core.KleosOutlookAddIn.AddinHelpers;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.WPF;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi;
using TelroVo.Kleos.Outlook.Localizations;
using TelroVo.Kleos.Outlook.ViewModel;
using TelroVo.Kleos.Outlook.ViewModel.Scenarios.Appointment;
using TelroVo.Kleos.Outlook.ViewModel.Scenarios.Follow_up;
using TelroVo.Kleos.Outlook.ViewModel.Scenarios.Task;
using Unity;
using Unity.Lifetime;
using Word = Microsoft.Office.Interop.Word;

namespace TelroVo.Core.KleosOutlookAddIn
{
    /// <summary>
    /// What the add-in runs on: the services, the view models and their container, made at start; the Kleos
    /// shell of each Outlook window; and the mails as the pages see them, each wrapped around its Outlook item.
    /// </summary>
    public sealed partial class ThisAddIn
    {
        private IUnityContainer _container;
        private IAddinApplication _addinApplication;
        private ISettingsService _settingsService;

        /// <summary>
        /// Makes the services and one container that gives them, and the view models that the navigation shows,
        /// to every page. Each shell gets a navigation of its own; the rest is shared by every window.
        /// </summary>
        private void CreateServices()
        {
            // The UI culture is read once. It is registered in the container, set on
            // AddinApplication, and passed by CreateShell to every shell.
            var culture = CultureInfo.CurrentUICulture;
            var statePersister = new StatePersister();
            var settingsService = new SettingsService();
            var localizationService = new LocalizationService(settingsService);
            var restUriEnvironment = new RestUriEnvironment(statePersister);
            var tokenDataStore = new TokenDataStore(statePersister);
            var messageBroker = new MessageBroker();
            // The environment gets the same persister, broker and token store that are registered
            // below, so the pages and the environment share one instance of each.
            var environment = new EnviromentViewModel(statePersister, messageBroker, tokenDataStore);
            localizationService.Initialize(culture);

            var container = new UnityContainer();
            // Registered as the CultureInfo instance; GetAndTrackShellViewModel overrides this
            // dependency on each shell resolve with the culture it is given.
            container.RegisterInstance(culture);
            container.RegisterInstance<IStatePersister>(statePersister);
            container.RegisterInstance<ISettingsService>(settingsService);
            container.RegisterInstance<ILocalizationService>(localizationService);
            container.RegisterInstance<IRestUriEnvironment>(restUriEnvironment);
            container.RegisterInstance<ITokenDataStore>(tokenDataStore);
            container.RegisterInstance<IMessageBroker>(messageBroker);
            container.RegisterInstance<IEnviromentViewModel>(environment);
            // The same environment tells the pages when the user signs in or out; the container disposes it once.
            container.RegisterInstance<INotifyPropertyChanged>(environment, new ExternallyControlledLifetimeManager());
            // A factory, not an instance: each resolve reads environment.MailItem at that moment.
            // A view model therefore gets the mail current when it is made, not when the container
            // was built.
            container.RegisterFactory<MailItemInfo>(c => environment.MailItem);
            // Any later call to GetAndTrackShellViewModel that passes a window service replaces
            // this registration. CreateShell passes null, so this one stays.
            container.RegisterInstance<IWindowService>(new WindowService(() => showHideItem(false)));

            // Container-controlled services are made on first resolve and then shared by every
            // shell. They are disposed together with the container.
            container.RegisterType<ILoginService, LoginService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IActivityService, ActivityService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IAttachmentsService, AttachmentsService>(new ContainerControlledLifetimeManager());
            container.RegisterType<ICasesService, CasesService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IFolderService, FolderService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IFollowUpService, FollowUpService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IMailPatternService, MailPatternService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IMailService, MailService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IOptionService, OptionService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IRecipientsService, RecipientsService>(new ContainerControlledLifetimeManager());
            container.RegisterType<ITimesheetService, TimesheetService>(new ContainerControlledLifetimeManager());

            // With no lifetime manager these registrations are transient: every Resolve makes a
            // new instance. This is how each shell gets its own navigation and pages.
            container.RegisterType<INavigationService, NavigationService>();
            container.RegisterType<IShellViewModel, ShellViewModel>();
            container.RegisterType<ISideShellViewModel, SideShellViewModel>();
            container.RegisterType<IChoiceScenarioViewModel, ChoiceScenarioViewModel>();
            container.RegisterType<ITutorialViewModel, TutorialViewModel>();
            container.RegisterType<ILoginViewModel, LoginViewModel>();
            container.RegisterType<IAuthorizationViewModel, AuthorizationViewModel>();
            container.RegisterType<ISelectionCountryViewModel, SelectionCountryViewModel>();
            container.RegisterType<OldVersionViewModel>();
            container.RegisterType<ICourtesyViewModel, CourtesyViewModel>();
            container.RegisterType<IFiledViewModel, FiledViewModel>();
            container.RegisterType<INewMailViewModel, NewMailViewModel>();
            container.RegisterType<INewMailFiledViewModel, NewMailFiledViewModel>();
            container.RegisterType<ISearchCasesViewModel, SearchCasesViewModel>();
            container.RegisterType<ISearchFoldersViewModel, SearchFoldersViewModel>();
            container.RegisterType<IMenuViewModel, MenuViewModel>();
            container.RegisterType<IBookActivityViewModel, BookActivityViewModel>();
            container.RegisterType<IAppointmentViewModel, AppointmentViewModel>();
            container.RegisterType<ITaskViewModel, TaskViewModel>();
            container.RegisterType<IFollowUpViewModel, FollowUpViewModel>();
            container.RegisterType<IMailPatternViewModel, MailPatternViewModel>();
            container.RegisterType<IWizardCreateMailViewModel, WizardCreateMailViewModel>();
            container.RegisterType<IWizardNextStepsViewModel, WizardNextStepsViewModel>();

            // The application registers itself in the container it wraps, so view models can
            // resolve IAddinApplication. The culture set here is the one CreateShell later reads
            // back.
            var addinApplication = new AddinApplication(container, environment) { CultureInfo = culture };
            container.RegisterInstance<IAddinApplication>(addinApplication);
            // DisposeServices removes this handler through _addinApplication.Enviroment, which is
            // this same environment object.
            environment.MailSent += Environment_MailSent;

            // The fields are set only after every registration is done. CreateShell, which checks
            // _addinApplication, therefore sees either nothing or a complete container.
            _container = container;
            _settingsService = settingsService;
            _addinApplication = addinApplication;
            Log("Services made: " + container.Registrations.Count() + " registrations in the container.");
        }

        /// <summary>
        /// Lets go of the shells' services, and of the container, which disposes what it holds.
        /// </summary>
        private void DisposeServices()
        {
            if (_addinApplication != null)
            {
                // The handler is unsubscribed before the reference is dropped, so the environment
                // no longer calls back into the add-in.
                _addinApplication.Enviroment.MailSent -= Environment_MailSent;
                _addinApplication = null;
            }

            if (_container != null)
            {
                // Disposing the container disposes the instances it controls, such as the shared
                // services. Shells still held in _shells are not untracked by this step.
                _container.Dispose();
                _container = null;
                Log("Services disposed.");
            }

            _settingsService = null;
        }

        /// <summary>
        /// The Kleos shell of a window, which shows its pages, given the window's mail (if any).
        /// </summary>
        private IShellViewModel CreateShell(Guid windowId, MailItemInfo mail)
        {
            // Before CreateServices or after DisposeServices there is no application, so no shell
            // is made; CreatePaneContent then returns an empty control.
            if (_addinApplication == null)
            {
                return null;
            }

            // A null window service keeps the container's WindowService in place. The enabled
            // setting decides whether the shell navigates to its start page or does not navigate.
            var shell = _addinApplication.GetAndTrackShellViewModel(_addinApplication.CultureInfo, _settingsService, null, false, mail,
                Properties.Settings.Default.IsKleosAddinEnabled);
            // Indexer assignment: a second call with the same Guid overwrites the stored entry,
            // and ReleaseShell then finds only the latest shell.
            _shells[windowId] = shell;
            return shell;
        }

        private void ReleaseShell(Guid windowId)
        {
            // An unknown Guid does nothing, so a second release for the same window finds nothing.
            if (_shells.TryGetValue(windowId, out var shell))
            {
                _shells.Remove(windowId);
                // After DisposeServices the application is null: the shell is removed from the map
                // but not untracked or disposed.
                _addinApplication?.UntrackShellViewModel(shell);
            }
        }

        /// <summary>
        /// The task pane's content: the shell's page (WPF, in a WinForms host). Where WPF cannot be loaded, the
        /// pane stays empty and the log says why.
        /// </summary>
        private UserControl CreatePaneContent(IShellViewModel shell)
        {
            // A control is returned in every case, so the caller always has pane content, even if
            // it is empty.
            var content = new UserControl();
            if (shell == null)
            {
                return content;
            }

            try
            {
                // WPF types are reached only inside ShellHost.Create. A WPF assembly that fails to
                // load therefore throws at this call, where it can be caught, rather than when
                // ThisAddIn is loaded.
                content.Controls.Add(ShellHost.Create(shell));
            }
            catch (System.Exception ex) when (ex is FileNotFoundException || ex is TypeLoadException)
            {
                // Only load failures are caught here; any other exception goes to the caller, and
                // ShowInspectorShell logs it.
                Log("The Kleos pane cannot show its page: WPF does not load (" + ex.GetType().Name + ").");
            }

            return content;
        }

        /// <summary>
        /// Gives a mail window its shell, told of the window's mail, and its task pane.
        /// </summary>
        private async Task ShowInspectorShell(OutlookInspector window)
        {
            try
            {
                // The mail is converted before the shell exists, so the shell is told of it while
                // it is being created.
                var mail = await ToMailItemInfo(window.CurrentMail);
                var shell = CreateShell(window.InspectorGuid, mail);
                // If the shell is null the pane is still made, holding an empty control.
                window.TaskPane = CreateTaskPane(window.Window, shell);
            }
            catch (System.Exception ex)
            {
                // The method is async, so an exception would otherwise rest unobserved in the
                // returned Task; it is logged here instead.
                Log("The mail window's Kleos pane failed: " + ex);
            }
        }

        /// <summary>
        /// The mail as the pages see it: every change they make goes to the Outlook item.
        /// </summary>
        private MailItemWrappedInfo WrapMail(MailItem mail)
        {
            // One MailHelper serves every delegate below and the collection handler, so all of
            // them act on the same Outlook item.
            var helper = new MailHelper(mail);
            // The lambdas capture mail. Closing and pane visibility look up the window by this
            // item at the time they are called, not when the mail is wrapped.
            var wrapped = new MailItemWrappedInfo(
                helper.Save,
                helper.AddRecipient,
                helper.SetSender,
                helper.SetSubject,
                helper.AddBody,
                () => mail.HTMLBody,
                helper.ReadProperty,
                helper.SetPriority,
                helper.AddAttachment,
                helper.SaveAttachment,
                helper.GetThreadID,
                (info, onMailSent) => SendMail(mail, helper, info, onMailSent),
                helper.ReadUserProperty,
                ActionAfterSendMail,
                (ex, info) => Log("Sending \"" + info?.Subject + "\" failed: " + ex.Message),
                helper.SetCategory,
                ConvertWordToPdf,
                option => FindMailWindow(mail)?.Window.Close(CloseMode(option)),
                ShowDetachedWindow,
                visible => ShowHidePane(mail, visible),
                OpenNewPreparedEmail,
                helper.ClearUserProperties);

            // Attachments and existing user properties are loaded before the CollectionChanged
            // handler is attached, so loading them writes nothing back to the item.
            wrapped.SetAttachments(helper.GetAttachments());
            foreach (var name in helper.UserPropertyNames())
            {
                wrapped.UserPropertiesChanged(name);
            }

            ((INotifyCollectionChanged)wrapped.UserProperties).CollectionChanged += (sender, e) => WriteUserProperties(helper, e);
            return wrapped;
        }

        /// <summary>
        /// Sends the mail from Outlook; once its copy is in Sent Items, the page's filing callback runs on it, found
        /// by the thread id written in the mail.
        /// </summary>
        private void SendMail(MailItem mail, MailHelper helper, MailItemInfo info, Func<MailItemInfo, Task<bool>> onMailSent)
        {
            // The thread id keys MailInSending. Putting it on info as well lets the stored
            // callback run on the mail that carries the same id.
            var threadId = helper.EnsureThreadID();
            info.ThreadID = threadId;
            // The entry is stored before Send, so it already exists when the sent copy appears.
            // The callback casts its state back to MailItemInfo. A later send with the same id
            // replaces the entry.
            MailInSending[threadId] = Tuple.Create<Func<object, Task<bool>>, object>(state => onMailSent((MailItemInfo)state), info);
            mail.Send();
        }

        /// <summary>
        /// Converts a Word document to PDF through Word; a failure is logged, and no PDF is made.
        /// </summary>
        private static void ConvertWordToPdf(string wordPath, string pdfPath, string attachmentPath)
        {
            // Declared outside the try so that finally can quit Word even when Open or the export
            // throws.
            Word.Application word = null;
            try
            {
                word = new Word.Application();
                var document = word.Documents.Open(wordPath);
                document.ExportAsFixedFormat(pdfPath, Word.WdExportFormat.wdExportFormatPDF);
                // Passing false closes the document without saving changes to it.
                document.Close(false);
            }
            catch (System.Exception ex)
            {
                Log("No PDF of " + attachmentPath + ": " + ex.Message);
            }
            finally
            {
                // If Word never started, word is null and there is nothing to quit.
                word?.Quit();
            }
        }

        private static void WriteUserProperties(MailHelper helper, NotifyCollectionChangedEventArgs e)
        {
            // A Replace event has both old and new items; a name found in both counts as updated,
            // not cleared. Example: old (A,1),(B,2) and new (A,3) writes B as null, then A as 3.
            var added = e.NewItems?.Cast<Tuple<string, object>>().ToList() ?? new List<Tuple<string, object>>();
            foreach (var removed in e.OldItems?.Cast<Tuple<string, object>>() ?? Enumerable.Empty<Tuple<string, object>>())
            {
                if (added.All(p => p.Item1 != removed.Item1))
                {
                    helper.WriteUserProperty(removed.Item1, null);
                }
            }

            foreach (var property in added)
            {
                helper.WriteUserProperty(property.Item1, property.Item2);
            }
        }

        private OutlookInspector FindMailWindow(MailItem mail)
        {
            // Matches by reference against the mail each window held when it opened; the result is
            // null when no open window holds this item.
            return _activeinspectors.FirstOrDefault(i => i.CurrentMail == mail);
        }

        /// <summary>
        /// Shows or hides the Kleos pane of the mail's window, or else of the main window.
        /// </summary>
        private void ShowHidePane(MailItem mail, bool visible)
        {
            // Falls back to the main window's pane when no item window holds the mail; if neither
            // has a pane, nothing changes.
            var taskPane = FindMailWindow(mail)?.TaskPane ?? FindOutlookExplorer(_explorer)?.TaskPane;
            if (taskPane != null)
            {
                taskPane.Visible = visible;
            }
        }

        private static OlInspectorClose CloseMode(InspectorCloseOption option)
        {
            switch (option)
            {
                // Only these two options map to a fixed close mode; every other option asks the
                // user whether to save.
                case InspectorCloseOption.SaveAndClose:
                    return OlInspectorClose.olSave;
                case InspectorCloseOption.Discard:
                    return OlInspectorClose.olDiscard;
                default:
                    return OlInspectorClose.olPromptForSave;
            }
        }
    }
}
