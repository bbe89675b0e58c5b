using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Threading;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools;
using Microsoft.Win32;
using TelroVo.Core.DocumentHelper.Mail;
using TelroVo.Core.KleosOutlookAddIn.AddinHelpers;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.WPF;

namespace TelroVo.Core.KleosOutlookAddIn
{
    /// <summary>
    /// The add-in inside Outlook. At start it makes its services (ThisAddIn.Services.cs), follows Outlook's main window
    /// and every mail window, gives each a Kleos shell in a task pane (shown and hidden by the ribbon's Kleos
    /// button), hands the selected mails to the main window's shell once the selection has settled, and runs the
    /// filing callback of a mail sent from the pane on its copy in Sent Items.
    /// </summary>
    public sealed partial class ThisAddIn
    {
        private const string LOCAL_LOG_PATH = "LocalLogPath";
        private const int MaxLevel = 2;
        private const string AddinRegistryKey = @"Software\Microsoft\Office\Outlook\Addins\TelroVo.Core.Outlook.AddIn";
        private const string ForceDefaultSendingAccountValue = "ForceDefaultSendingAccount";
        private const string SentFolderName = "Sent Items";
        private const string LogFileName = "KleosOutlookAddIn.log";
        private const string LogCategory = "Kleos";
        private const string TaskPaneTitle = "Kleos";

        private static readonly TimeSpan SelectionSettleTime = TimeSpan.FromMilliseconds(300);

        internal static List<OutlookExplorer> _activeWindows = new List<OutlookExplorer>();
        internal static List<OutlookInspector> _activeinspectors = new List<OutlookInspector>();
        internal static IRibbonUI _ribbon;

        private readonly object lastSelectedLock = new object();
        private readonly Dictionary<Guid, string[]> _lastSelectedMailEntryIds = new Dictionary<Guid, string[]>();
        private readonly Dictionary<Guid, IShellViewModel> _shells = new Dictionary<Guid, IShellViewModel>();
        private readonly List<Items> _sentItems = new List<Items>();
        private readonly List<string> _sentFolderIds = new List<string>();
        private DispatcherTimer _timer;
        private bool? _forceDefaultSendingAccount;
        private Dispatcher _dispatcher;
        private Explorer _explorer;
        private Inspectors _inspectors;
        private RecipientInfo _currentUser;
        private TraceListener _logListener;

        public stdole.IPictureDisp m_pictdisp;

        public Dispatcher Dispatcher => _dispatcher;

        public SynchronizationContext TheWindowsFormsSynchronizationContext { get; private set; }

        /// <summary>
        /// The filing callbacks of the mails being sent, by the thread id written in each mail's body, with the
        /// state each callback is given.
        /// </summary>
        public IDictionary<string, Tuple<Func<object, Task<bool>>, object>> MailInSending { get; } =
            new Dictionary<string, Tuple<Func<object, Task<bool>>, object>>();

        private bool ForceDefaultSendingAccount
        {
            get
            {
                if (_forceDefaultSendingAccount.HasValue)
                {
                    return _forceDefaultSendingAccount.Value;
                }

                if (Application == null)
                {
                    return false;
                }

                _forceDefaultSendingAccount = ReadAddinRegistryValue(ForceDefaultSendingAccountValue) is int flag && flag != 0;
                return _forceDefaultSendingAccount.Value;
            }
        }

        internal static void SetAddinStatus(bool enabled)
        {
            Properties.Settings.Default.IsKleosAddinEnabled = enabled;
            SettingsService.Save(Properties.Settings.Default);
        }

        internal static OutlookExplorer FindOutlookExplorer(object window)
        {
            return _activeWindows.FirstOrDefault(w => w.Window == window);
        }

        internal static OutlookInspector FindOutlookInspector(object window)
        {
            return _activeinspectors.FirstOrDefault(w => w.Window == window);
        }

        /// <summary>
        /// Opens the mail in a window of its own, where the Kleos pane works on that mail alone.
        /// </summary>
        public void ShowDetachedWindow(MailItemInfo mail)
        {
            if (Application == null || string.IsNullOrEmpty(mail?.EntryId))
            {
                return;
            }

            (Application.Session.GetItemFromID(mail.EntryId, Type.Missing) as MailItem)?.Display(false);
        }

        internal void HandleSentMailsListenerForAllAccounts()
        {
            foreach (var folder in GetListOfSentMailFolders())
            {
                var items = folder.Items;
                items.ItemAdd += _sentItems_ItemAdd;
                _sentItems.Add(items);
                _sentFolderIds.Add(folder.EntryID);
            }
        }

        protected override IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return new KleosOutlookRibbon();
        }

        private void InternalStartup()
        {
            Startup += ThisAddIn_Startup;
            Shutdown += ThisAddIn_Shutdown;
        }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
            TheWindowsFormsSynchronizationContext = SynchronizationContext.Current ?? CreateWindowsFormsSynchronizationContext();
            if (Application == null)
            {
                return;
            }

            StartLog();
            GlobalExceptionWatcher.GlobalExceptionCaught += GlobalExceptionWatcher_GlobalExceptionCaught;
            GlobalExceptionWatcher.Watch();
            CreateServices();

            ((ApplicationEvents_11_Event)Application).ItemSend += Application_ItemSend;

            _explorer = Application.ActiveExplorer();
            if (_explorer != null)
            {
                ((ExplorerEvents_10_Event)_explorer).SelectionChange += Exp_SelectionChange;
                ((ExplorerEvents_10_Event)_explorer).InlineResponse += ThisAddIn_InlineResponse;
                ((ExplorerEvents_10_Event)_explorer).InlineResponseClose += ThisAddIn_InlineResponseClose;
                ((ExplorerEvents_10_Event)_explorer).Close += ThisAddIn_Close;
                if (_explorer.NavigationPane != null)
                {
                    _explorer.NavigationPane.ModuleSwitch += NavigationPane_ModuleSwitch;
                }

                TrackExplorer(_explorer);
            }

            _inspectors = Application.Inspectors;
            _inspectors.NewInspector += Inspectors_NewInspector;

            HandleSentMailsListenerForAllAccounts();
            Log("Started: " + _activeWindows.Count + " main window(s), " + _sentItems.Count + " sent folder(s) followed.");
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            ResetEvent();
            Log("Shut down.");
            StopLog();
        }

        private void ThisAddIn_Close()
        {
            // Outlook closes its main window without always raising Shutdown: let go of everything here.
            ResetEvent();
        }

        private void ResetEvent()
        {
            var timer = _timer;
            _timer = null;
            timer?.Stop();

            if (Application == null)
            {
                return;
            }

            ((ApplicationEvents_11_Event)Application).ItemSend -= Application_ItemSend;
            if (_explorer != null)
            {
                ((ExplorerEvents_10_Event)_explorer).SelectionChange -= Exp_SelectionChange;
                ((ExplorerEvents_10_Event)_explorer).InlineResponse -= ThisAddIn_InlineResponse;
                ((ExplorerEvents_10_Event)_explorer).InlineResponseClose -= ThisAddIn_InlineResponseClose;
                ((ExplorerEvents_10_Event)_explorer).Close -= ThisAddIn_Close;
                if (_explorer.NavigationPane != null)
                {
                    _explorer.NavigationPane.ModuleSwitch -= NavigationPane_ModuleSwitch;
                }

                _explorer = null;
            }

            if (_inspectors != null)
            {
                _inspectors.NewInspector -= Inspectors_NewInspector;
                _inspectors = null;
            }

            foreach (var items in _sentItems)
            {
                items.ItemAdd -= _sentItems_ItemAdd;
            }

            _sentItems.Clear();
            _sentFolderIds.Clear();

            foreach (var window in _activeWindows.ToArray())
            {
                WrappedWindow_Close(window, EventArgs.Empty);
            }

            foreach (var inspector in _activeinspectors.ToArray())
            {
                WrappedInspectorWindow_Close(inspector, EventArgs.Empty);
            }

            DisposeServices();
            GlobalExceptionWatcher.UnWatch();
            GlobalExceptionWatcher.GlobalExceptionCaught -= GlobalExceptionWatcher_GlobalExceptionCaught;
        }

        private void TrackExplorer(Explorer explorer)
        {
            var window = new OutlookExplorer(explorer);
            window.Close += WrappedWindow_Close;
            window.InvalidateControl += WrappedWindow_InvalidateControl;
            window.TaskPane = CreateTaskPane(explorer, CreateShell(window.ExplorerGuid, null));
            _activeWindows.Add(window);
        }

        private void Inspectors_NewInspector(Inspector Inspector)
        {
            if (!(Inspector.CurrentItem is MailItem))
            {
                return;
            }

            var window = new OutlookInspector(Inspector);
            window.Close += WrappedInspectorWindow_Close;
            window.InvalidateControl += WrappedInspectorWindow_InvalidateControl;
            _activeinspectors.Add(window);
            Log("Mail window opened: " + window.CurrentMail.Subject);
            _ = ShowInspectorShell(window);
        }

        /// <summary>
        /// The pane is created hidden, showing the window's Kleos shell.
        /// </summary>
        private CustomTaskPane CreateTaskPane(object window, IShellViewModel shell)
        {
            var taskPane = CustomTaskPanes.Add(CreatePaneContent(shell), TaskPaneTitle, window);
            taskPane.VisibleChanged += TaskPane_VisibleChanged;
            return taskPane;
        }

        private void ReleaseTaskPane(CustomTaskPane taskPane)
        {
            if (taskPane != null)
            {
                taskPane.VisibleChanged -= TaskPane_VisibleChanged;
                CustomTaskPanes.Remove(taskPane);
            }
        }

        private void TaskPane_VisibleChanged(object sender, EventArgs e)
        {
            _ribbon?.InvalidateControl(KleosOutlookRibbon.KleosButtonId);

            var taskPane = (CustomTaskPane)sender;
            var window = FindOutlookExplorer(taskPane.Window);
            if (taskPane.Visible && window != null)
            {
                // A pane that opens is handed the current selection again.
                ForgetSelection(window.ExplorerGuid);
                RetrieveAndSetSelectedMail();
            }
        }

        private void WrappedWindow_Close(object sender, EventArgs e)
        {
            var window = (OutlookExplorer)sender;
            window.Close -= WrappedWindow_Close;
            window.InvalidateControl -= WrappedWindow_InvalidateControl;
            _activeWindows.Remove(window);
            ReleaseShell(window.ExplorerGuid);
            ReleaseTaskPane(window.TaskPane);
            window.Dispose();
        }

        private void WrappedWindow_InvalidateControl(object sender, InvalidateEventArgs e)
        {
            _ribbon?.InvalidateControl(e.ControlID);
        }

        private void WrappedInspectorWindow_Close(object sender, EventArgs e)
        {
            var window = (OutlookInspector)sender;
            window.Close -= WrappedInspectorWindow_Close;
            window.InvalidateControl -= WrappedInspectorWindow_InvalidateControl;
            _activeinspectors.Remove(window);
            ReleaseShell(window.InspectorGuid);
            ReleaseTaskPane(window.TaskPane);
            window.InvalidToken();
            window.Dispose();
        }

        private void WrappedInspectorWindow_InvalidateControl(object sender, InvalidateEventArgs e)
        {
            _ribbon?.InvalidateControl(e.ControlID);
        }

        private void NavigationPane_ModuleSwitch(NavigationModule CurrentModule)
        {
            if (CurrentModule.NavigationModuleType != OlNavigationModuleType.olModuleMail)
            {
                // Outside the mail module there is nothing to file.
                showHideItem(false);
            }
        }

        private void showHideItem(bool show)
        {
            var taskPane = FindOutlookExplorer(_explorer)?.TaskPane;
            if (taskPane != null)
            {
                taskPane.Visible = show;
            }
        }

        private void Exp_SelectionChange()
        {
            RetrieveAndSetSelectedMail();
        }

        private void ThisAddIn_InlineResponse(object Item)
        {
            if (Item is MailItem)
            {
                RetrieveAndSetSelectedMail();
            }
        }

        private void ThisAddIn_InlineResponseClose()
        {
            RetrieveAndSetSelectedMail();
        }

        /// <summary>
        /// Waits for the selection to settle: every change starts the wait again, and the mails are read once
        /// it ends (EventCallback).
        /// </summary>
        private void RetrieveAndSetSelectedMail()
        {
            if (_timer == null)
            {
                _timer = new DispatcherTimer(DispatcherPriority.Background, _dispatcher ?? Dispatcher.CurrentDispatcher) { Interval = SelectionSettleTime };
                _timer.Tick += EventCallback;
            }

            _timer.Stop();
            _timer.Start();
        }

        private void EventCallback(object sender, EventArgs e)
        {
            var timer = _timer;
            _timer = null;
            timer?.Stop();
            _ = AsyncEventCallback();
        }

        private async Task AsyncEventCallback()
        {
            try
            {
                var window = FindOutlookExplorer(_explorer);
                if (Application == null || window == null)
                {
                    return;
                }

                var inlineResponse = GetInlineResponse();
                var mails = inlineResponse != null
                    ? new[] { inlineResponse }
                    : _explorer.Selection.OfType<MailItem>().ToArray();
                if (!IsLastSelectionChanged(window.ExplorerGuid, mails))
                {
                    return;
                }

                window.RefreshToken();
                _shells.TryGetValue(window.ExplorerGuid, out var shell);
                if (mails.Length == 1)
                {
                    await ChangedMail(mails[0], shell, window.Token);
                }
                else if (mails.Length == 0)
                {
                    shell?.NavigateToCourtesyView();
                }
                else
                {
                    await NotifyMultipleItemSelected(mails, shell);
                }
            }
            catch (System.Exception ex)
            {
                Log("Reading the selection failed: " + ex);
            }
        }

        private bool IsLastSelectionChanged(Guid id, IEnumerable<MailItem> selection)
        {
            lock (lastSelectedLock)
            {
                if (selection == null)
                {
                    _lastSelectedMailEntryIds.Remove(id);
                    return true;
                }

                var entryIds = selection.Select(m => m.EntryID).ToArray();
                if (_lastSelectedMailEntryIds.TryGetValue(id, out var last) && last.SequenceEqual(entryIds))
                {
                    return false;
                }

                _lastSelectedMailEntryIds[id] = entryIds;
                return true;
            }
        }

        private void ForgetSelection(Guid id)
        {
            lock (lastSelectedLock)
            {
                _lastSelectedMailEntryIds.Remove(id);
            }
        }

        private async Task ChangedMail(MailItem mail, IShellViewModel shell, CancellationToken token)
        {
            if (mail == null)
            {
                return;
            }

            var info = await ToMailItemInfo(mail);
            if (token.IsCancellationRequested)
            {
                return;
            }

            Log("Mail handed to the Kleos shell" + (shell == null ? " (none yet)" : string.Empty) + ": " + Describe(info));
            shell?.NotifyMailItemChanged(info);
        }

        private async Task NotifyMultipleItemSelected(IEnumerable<MailItem> items, IShellViewModel shell)
        {
            var infos = new List<MailItemInfo>();
            foreach (var mail in items)
            {
                infos.Add(await ToMailItemInfo(mail));
            }

            if (infos.Any(m => m.IsDraft))
            {
                // Several drafts can't be filed.
                shell?.NavigateToCourtesyView(CourtesyStatus.DRAFT_MAIL);
                return;
            }

            Log(infos.Count + " mails handed to the Kleos shell" + (shell == null ? " (none yet)" : string.Empty) + ": "
                + string.Join("; ", infos.Select(Describe)));
            shell?.NotifyMultipleMailItemSelected(infos.ToArray());
        }

        private async Task<MailItemInfo> ToMailItemInfo(MailItem mail)
        {
            var body = mail.Body;
            var parentEntryId = await GetParentEntryId();
            var info = new MailItemInfo(WrapMail(mail))
            {
                Subject = mail.Subject,
                Body = body,
                BodyHtml = mail.HTMLBody,
                EntryId = mail.EntryID,
                ParentEntryId = parentEntryId,
                BoxType = _sentFolderIds.Contains(parentEntryId) ? FolderType.Sent : FolderType.Inbox,
                ThreadID = new MailHelper(mail).GetThreadID(),
                IsNewMail = !mail.Sent,
                IsDraft = !mail.Sent,
                MailDate = mail.Sent ? mail.ReceivedTime : mail.LastModificationTime,
                CaseID = GetCaseId(body),
                Priority = new MailHelper(mail).GetPriority(),
                MailCategory = mail.Categories,
                From = mail.Sent
                    ? new RecipientInfo { Name = mail.SenderName, Email = mail.SenderEmailAddress }
                    : await GetCurrentUserInfo(false)
            };

            foreach (Recipient recipient in mail.Recipients)
            {
                var recipientInfo = new RecipientInfo { Name = recipient.Name, Email = recipient.Address };
                switch ((OlMailRecipientType)recipient.Type)
                {
                    case OlMailRecipientType.olCC:
                        info.CC.Add(recipientInfo);
                        break;
                    case OlMailRecipientType.olBCC:
                        info.BCC.Add(recipientInfo);
                        break;
                    default:
                        info.TO.Add(recipientInfo);
                        break;
                }
            }

            return info;
        }

        private static string Describe(MailItemInfo info)
        {
            return "\"" + info.Subject + "\" from " + info.From?.Email + (info.ThreadID == null ? string.Empty : " " + info.ThreadID);
        }

        private Task<string> GetParentEntryId()
        {
            return Task.FromResult(_explorer?.CurrentFolder?.EntryID ?? string.Empty);
        }

        private Task<RecipientInfo> GetCurrentUserInfo(bool refresh)
        {
            if (_currentUser == null || refresh)
            {
                _currentUser = GetCurrentUserRecipientInfo(Application?.Session.CurrentUser);
            }

            return Task.FromResult(_currentUser);
        }

        private RecipientInfo GetCurrentUserRecipientInfo(Recipient currentUser)
        {
            return currentUser == null
                ? new RecipientInfo()
                : new RecipientInfo { Name = currentUser.Name, Email = currentUser.Address };
        }

        private MailItem GetInlineResponse()
        {
            return _explorer?.ActiveInlineResponse as MailItem;
        }

        private void SendMailInlineResponse()
        {
            GetInlineResponse()?.Send();
        }

        /// <summary>
        /// The case a mail was filed to, for a mail whose thread is being sent from the pane.
        /// </summary>
        private int GetCaseId(string body)
        {
            var threadId = ThreadIDManager.FindThreadID(body);
            return threadId != null && MailInSending.TryGetValue(threadId, out var sending) && sending.Item2 is MailItemInfo mail
                ? mail.CaseID
                : 0;
        }

        /// <summary>
        /// Starts a new mail with the given body and subject.
        /// </summary>
        private void OpenNewPreparedEmail(string body, string subject)
        {
            if (Application == null)
            {
                return;
            }

            var mail = (MailItem)Application.CreateItem(OlItemType.olMailItem);
            mail.Subject = subject;
            mail.HTMLBody = body;
            mail.Display(false);
        }

        private void Environment_MailSent(object sender, MailEventArgs e)
        {
            if (GetInlineResponse() != null && e.MailInfo?.EntryId == GetInlineResponse().EntryID)
            {
                SendMailInlineResponse();
            }
        }

        private void Application_ItemSend(object Item, ref bool Cancel)
        {
            var threadId = Item is MailItem mail ? new MailHelper(mail).GetThreadID() : null;
            if (threadId != null && MailInSending.ContainsKey(threadId))
            {
                Log("Sending " + threadId + ": its filing callback runs once its copy is in Sent Items.");
            }
        }

        /// <summary>
        /// Files the sent mail: the mail as the pages see it, wrapped now around its copy in Sent Items (the item
        /// sent can no longer be used), is given to its filing callback.
        /// </summary>
        private async Task ManageSentMail(Func<object, Task<bool>> callback, object state, MailItem sentCopy)
        {
            try
            {
                ((MailItemInfo)state).MailItemWrappedInfo = (await ToMailItemInfo(sentCopy)).MailItemWrappedInfo;
                var filed = await callback(state);
                Log("Filing callback " + (filed ? "succeeded." : "failed."));
                if (filed)
                {
                    ActionAfterSendMail(state as MailItemInfo);
                }
            }
            catch (System.Exception ex)
            {
                Log("Filing callback failed: " + ex);
            }
        }

        /// <summary>
        /// The mail filed once sent is handed to the main window's shell, which shows it as a new mail filed, with
        /// its menu; the ribbon and the pane read the selection again.
        /// </summary>
        private void ActionAfterSendMail(MailItemInfo mail)
        {
            foreach (var window in _activeWindows)
            {
                ForgetSelection(window.ExplorerGuid);
            }

            _ribbon?.Invalidate();
            var explorer = FindOutlookExplorer(_explorer);
            if (mail != null && explorer != null && _shells.TryGetValue(explorer.ExplorerGuid, out var shell))
            {
                Log("Filed mail handed to the Kleos shell: " + Describe(mail));
                shell.NotifyMailItemChanged(mail);
            }
        }

        private List<MAPIFolder> GetListOfSentMailFolders()
        {
            var folders = new List<MAPIFolder>();
            foreach (Store store in Application.Session.Stores)
            {
                MAPIFolder sentMail = null;
                try
                {
                    sentMail = store.GetDefaultFolder(OlDefaultFolders.olFolderSentMail);
                }
                catch (COMException)
                {
                    // Some stores (archives, shared folders) have no default folders.
                }

                if (sentMail != null || FindFolder(store.GetRootFolder(), SentFolderName, 0, out sentMail))
                {
                    folders.Add(sentMail);
                }
            }

            return folders;
        }

        private bool FindFolder(MAPIFolder parent, string name, int level, out MAPIFolder found)
        {
            found = null;
            if (parent == null || level > MaxLevel)
            {
                return false;
            }

            foreach (MAPIFolder folder in parent.Folders)
            {
                if (string.Equals(folder.Name, name, StringComparison.OrdinalIgnoreCase) || FindFolder(folder, name, level + 1, out found))
                {
                    found = found ?? folder;
                    return true;
                }
            }

            return false;
        }

        private void _sentItems_ItemAdd(object Item)
        {
            if (Item is MailItem mail)
            {
                Log("Sent: \"" + mail.Subject + "\"");
                _ribbon?.InvalidateControl(KleosOutlookRibbon.KleosGroupId);
                var threadId = new MailHelper(mail).GetThreadID();
                if (threadId != null && MailInSending.TryGetValue(threadId, out var sending))
                {
                    MailInSending.Remove(threadId);
                    _ = ManageSentMail(sending.Item1, sending.Item2, mail);
                }
            }
        }

        private void GlobalExceptionWatcher_GlobalExceptionCaught(object sender, GlobalExceptionWatcherCaughtEventArgs e)
        {
            Log("Unhandled: " + e.Error);
            e.TrySuppress = true;
        }

        private string RetrieveLocalLogPath()
        {
            if (ReadAddinRegistryValue(LOCAL_LOG_PATH) is string configured && !string.IsNullOrWhiteSpace(configured))
            {
                return configured;
            }

            var localData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            return Path.Combine(string.IsNullOrEmpty(localData) ? Path.GetTempPath() : localData, "TelroVo", "Kleos", "Logs");
        }

        private static object ReadAddinRegistryValue(string name)
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(AddinRegistryKey))
                {
                    return key?.GetValue(name);
                }
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        private void StartLog()
        {
            try
            {
                var folder = RetrieveLocalLogPath();
                Directory.CreateDirectory(folder);
                _logListener = new TextWriterTraceListener(Path.Combine(folder, LogFileName));
                Trace.Listeners.Add(_logListener);
                Trace.AutoFlush = true;
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine("No log file: " + ex.Message, LogCategory);
            }
        }

        private void StopLog()
        {
            if (_logListener != null)
            {
                Trace.Listeners.Remove(_logListener);
                _logListener.Dispose();
                _logListener = null;
            }
        }

        private static void Log(string message)
        {
            Trace.WriteLine(DateTime.Now.ToString("s") + " " + message, LogCategory);
        }

        private static SynchronizationContext CreateWindowsFormsSynchronizationContext()
        {
            try
            {
                return new WindowsFormsSynchronizationContext();
            }
            catch (System.Exception)
            {
                return new SynchronizationContext();
            }
        }
    }
}
