using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using OutlookHost;
using TelroVo.Core.KleosOutlookAddIn;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.ViewModel;
using Unity;

namespace AddIn_Test_Project.Tests.CoreOutlookAddIn
{
    /// <summary>
    /// The add-in loaded as Outlook loads it (the VSTO entry points), on the stand-in Outlook of
    /// stubs/OutlookHost: Startup makes the container and the main window's shell, a selection change
    /// reaches that shell, and Shutdown lets go of what Startup made. The user stays signed out.
    /// </summary>
    [TestClass]
    public class ThisAddInJoinTests
    {
        [TestMethod]
        public void Startup_SelectionReachesTheMainWindowShell_ShutdownReleasesIt()
        {
            var outlook = Outlook(out var session, out var explorer);
            var mail = new HostMailItem(outlook, "Anna Berg", "anna@example.com", "Contract draft", "Please see the draft.", true);
            session.Inbox.HostItems.Add(mail);
            var addin = Start(outlook);
            IEntryPoint entryPoint = addin;
            var container = (IUnityContainer)Field(addin, "_container");
            Assert.IsNotNull(container, "Startup makes the container.");
            var shells = (IDictionary<Guid, IShellViewModel>)Field(addin, "_shells");
            var shell = (ShellViewModel)shells.Values.Single();
            Assert.AreSame(container.Resolve<IAddinApplication>().Enviroment, shell.EnvironmentVM);
            Assert.AreEqual(1, addin.CustomTaskPanes.Count);
            Assert.IsNull(shell.EnvironmentVM.MailItem);

            // The selection is read once it has settled (the add-in's dispatcher timer): pump until then.
            explorer.Select(mail);
            PumpDispatcher(800);
            Assert.IsNotNull(shell.EnvironmentVM.MailItem, "The selected mail reaches the shell's environment.");
            Assert.AreEqual(mail.EntryID, shell.EnvironmentVM.MailItem.EntryId);
            Assert.AreEqual("Contract draft", shell.EnvironmentVM.MailItem.Subject);
            Assert.AreEqual("anna@example.com", shell.EnvironmentVM.MailItem.From.Email);

            entryPoint.OnShutdown();
            Assert.AreEqual(0, outlook.Handlers, "No add-in handler is left on Outlook's events.");
            Assert.AreEqual(0, shells.Count);
            Assert.IsNull(Field(addin, "_container"));
            Assert.AreEqual(0, addin.CustomTaskPanes.Count);
        }

        /// <summary>
        /// The item sent can no longer be used: the filing callback saves the copy that Sent Items gets, and the
        /// mail filed is handed to the main window's shell.
        /// </summary>
        [TestMethod]
        public void SendAndFile_TheFilingCallbackRunsOnTheSentItemsCopy()
        {
            var outlook = Outlook(out _, out _);
            var addin = Start(outlook);
            var reply = (HostMailItem)outlook.CreateItem(OlItemType.olMailItem);
            reply.Subject = "RE: Contract draft";
            reply.Recipients.Add("Anna Berg <anna@example.com>");
            reply.Display(false);
            var info = Shells(addin).Last().EnvironmentVM.MailItem;
            var mainShell = Shells(addin).First();
            string saved = null;

            info.MailItemWrappedInfo.SendMail(info, mail =>
            {
                mail.MailItemWrappedInfo.Save();
                saved = File.ReadAllText(mail.MailItemWrappedInfo.Path);
                mail.IsFilled = true;
                return Task.FromResult(true);
            });
            PumpDispatcher(100);

            Assert.IsTrue(reply.Moved);
            StringAssert.Contains(saved, "Subject: RE: Contract draft");
            Assert.AreEqual(0, addin.MailInSending.Count);
            // The filed mail reaches the main window's shell, whose start page shows a new mail filed on NewMailFiled.
            Assert.AreSame(info, typeof(ShellViewModel).GetField("_mailItem", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mainShell));
            ((IEntryPoint)addin).OnShutdown();
        }

        /// <summary>
        /// A Word document goes through Word's object model, which here hands it to LibreOffice: a stand-in
        /// soffice on the PATH writes the PDF.
        /// </summary>
        [TestMethod]
        public void ConvertWordToPdf_WritesThePdfThroughWord()
        {
            var wrapped = SelectedMail(out var addin, out _);
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var soffice = Path.Combine(folder, "soffice");
            File.WriteAllText(soffice, "#!/bin/sh\nwhile [ $# -gt 1 ]; do [ \"$1\" = --outdir ] && dir=$2; shift; done\nname=$(basename \"$1\")\ncp \"$1\" \"$dir/${name%.*}.pdf\"\n");
            Process.Start("chmod", "+x " + soffice).WaitForExit();
            var word = Path.Combine(folder, "contract.docx");
            File.WriteAllText(word, "the contract");
            var path = System.Environment.GetEnvironmentVariable("PATH");
            System.Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + path);
            try
            {
                wrapped.ConvertWordToPdf(word, Path.Combine(folder, "out.pdf"), "contract.docx");
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("PATH", path);
                ((IEntryPoint)addin).OnShutdown();
            }

            Assert.AreEqual("the contract", File.ReadAllText(Path.Combine(folder, "out.pdf")));
        }

        [TestMethod]
        public void NewPreparedEmail_OpensANewMailWithTheBodyAndTheSubject()
        {
            var wrapped = SelectedMail(out var addin, out var outlook);

            wrapped.NewPreparedEmail("Download it here.", "New version");

            var opened = (HostMailItem)outlook.HostInspectors.Cast<HostInspector>().Single().CurrentItem;
            Assert.AreEqual("New version", opened.Subject);
            Assert.AreEqual("Download it here.", opened.Body);
            ((IEntryPoint)addin).OnShutdown();
        }

        /// <summary>
        /// No mail or several mails leave no current mail, in the shell or on the page. Signed out, the page shown
        /// stays. Signed in with the permission for documents, no mail shows Courtesy; several mails with a draft
        /// among them show Courtesy telling that drafts can't be filed; several mails go on through Courtesy to the
        /// case search with the mails to file.
        /// </summary>
        [TestMethod]
        public void Selection_OfNoMailOrOfSeveral_ShowsCourtesyOrLeadsToTheCaseSearch()
        {
            var outlook = Outlook(out var session, out var explorer);
            var first = new HostMailItem(outlook, "Anna Berg", "anna@example.com", "Contract draft", "Please see the draft.", true);
            var second = new HostMailItem(outlook, "Registry", "registry@example.com", "Hearing date set", "On 3 May.", true);
            var draft = new HostMailItem(outlook, "Office", "office@example.com", "Reply", "Not yet sent.", false);
            draft.Save();
            var addin = Start(outlook);
            var shell = Shells(addin).Single();

            explorer.Select(first);
            PumpDispatcher(800);
            var shown = shell.Content;
            explorer.Select();
            PumpDispatcher(800);
            explorer.Select(first, second);
            PumpDispatcher(800);
            Assert.AreSame(shown, shell.Content);
            Assert.IsNull(shell.EnvironmentVM.MailItem);
            Assert.IsNull(shell.Content?.MailItem, "The page shown keeps no earlier mail.");

            SignIn(shell);
            try
            {
                explorer.Select(first);
                PumpDispatcher(800);
                explorer.Select(first, draft);
                PumpDispatcher(800);
                Assert.AreEqual(CourtesyStatus.DRAFT_MAIL, ((CourtesyViewModel)shell.Content).Status);
                Assert.IsNull(shell.Content.MailItem);

                explorer.Select();
                PumpDispatcher(800);
                Assert.AreEqual(CourtesyStatus.WaitingForInformation, ((CourtesyViewModel)shell.Content).Status);

                explorer.Select(first, second);
                PumpDispatcher(800);
                Assert.AreEqual(2, ((SearchCasesViewModel)shell.Content).MultipleMailItemSelected.Length);
                Assert.IsNull(shell.Content.MailItem);
            }
            finally
            {
                shell.EnvironmentVM.ResetUserInfo();
                ((IEntryPoint)addin).OnShutdown();
            }
        }

        /// <summary>
        /// A mail selected in Sent Items is a sent mail, and its id is its Outlook item's whenever it is selected.
        /// </summary>
        [TestMethod]
        public void Selection_InSentItems_IsASentMailWithTheIdOfItsItem()
        {
            var session = new HostNameSpace(new HostRecipient("Office", "office@example.com", OlMailRecipientType.olTo));
            var explorer = new HostExplorer(session.SentItems);
            var outlook = new HostApplication(session, explorer);
            var sent = new HostMailItem(outlook, "Office", "office@example.com", "Contract sent", "Here it is.", true);
            var other = new HostMailItem(outlook, "Office", "office@example.com", "Hearing", "On 3 May.", true);
            session.SentItems.HostItems.Add(sent);
            var addin = Start(outlook);
            var environment = Shells(addin).Single().EnvironmentVM;
            try
            {
                explorer.Select(sent);
                PumpDispatcher(800);
                var first = environment.MailItem;
                explorer.Select(other);
                PumpDispatcher(800);
                explorer.Select(sent);
                PumpDispatcher(800);

                Assert.AreEqual(FolderType.Sent, first.BoxType);
                Assert.AreNotSame(first, environment.MailItem);
                Assert.AreEqual(first.GetUniqueID(), environment.MailItem.GetUniqueID());
            }
            finally
            {
                ((IEntryPoint)addin).OnShutdown();
            }
        }

        /// <summary>
        /// A mail filed is saved as Outlook's message, headers and attachments with it; with the call cancelled, the
        /// upload goes no further.
        /// </summary>
        [TestMethod]
        public void StoreMailMessage_SavesTheMailAsAnOutlookMessage()
        {
            var wrapped = SelectedMail(out var addin, out _);
            var shell = Shells(addin).First();
            SignIn(shell);
            try
            {
                var filing = ((IUnityContainer)Field(addin, "_container")).Resolve<IMailService>().StoreMailMessage(shell.EnvironmentVM.MailItem, new CancellationToken(true));
                Assert.ThrowsException<AggregateException>(() => filing.Wait());
            }
            finally
            {
                shell.EnvironmentVM.ResetUserInfo();
                ((IEntryPoint)addin).OnShutdown();
            }

            StringAssert.EndsWith(wrapped.Path, ".msg");
            StringAssert.Contains(File.ReadAllText(wrapped.Path), "Subject: Contract draft");
        }

        private static HostApplication Outlook(out HostNameSpace session, out HostExplorer explorer)
        {
            session = new HostNameSpace(new HostRecipient("Office", "office@example.com", OlMailRecipientType.olTo));
            explorer = new HostExplorer(session.Inbox);
            return new HostApplication(session, explorer);
        }

        /// <summary>
        /// The add-in loaded on the stand-in Outlook as Outlook loads it.
        /// </summary>
        private static ThisAddIn Start(HostApplication outlook)
        {
            var hostServices = new ServiceContainer();
            hostServices.AddService(typeof(Application), outlook);
            var addin = new ThisAddIn(new Factory(), hostServices);
            ((IEntryPoint)addin).Initialize();
            ((IEntryPoint)addin).FinishInitialization();
            return addin;
        }

        /// <summary>
        /// The add-in started with a mail selected: that mail as the pages see it.
        /// </summary>
        private static MailItemWrappedInfo SelectedMail(out ThisAddIn addin, out HostApplication outlook)
        {
            outlook = Outlook(out var session, out var explorer);
            var mail = new HostMailItem(outlook, "Anna Berg", "anna@example.com", "Contract draft", "Please see the draft.", true);
            session.Inbox.HostItems.Add(mail);
            addin = Start(outlook);
            explorer.Select(mail);
            PumpDispatcher(800);
            return Shells(addin).First().EnvironmentVM.MailItem.MailItemWrappedInfo;
        }

        /// <summary>
        /// A user signed in with the permission for documents, as the sign-in and its check leave them.
        /// </summary>
        private static void SignIn(ShellViewModel shell)
        {
            shell.EnvironmentVM.SetUserInfo(new LoginPersisterState
            {
                User = new WkContext { UserName = "tester", Site = "firm.it" },
                HasAuthorizionForDocuments = true
            });
        }

        private static IEnumerable<ShellViewModel> Shells(ThisAddIn addin)
        {
            return ((IDictionary<Guid, IShellViewModel>)Field(addin, "_shells")).Values.Cast<ShellViewModel>().ToList();
        }

        private static object Field(ThisAddIn addin, string name)
        {
            return typeof(ThisAddIn).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(addin);
        }

        /// <summary>
        /// Runs what is due on this thread's dispatcher for about the given time; the timer stops itself on
        /// its first tick, so the frame ends once.
        /// </summary>
        private static void PumpDispatcher(int milliseconds)
        {
            var frame = new DispatcherFrame();
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(milliseconds) };
            timer.Tick += (sender, args) =>
            {
                timer.Stop();
                frame.Continue = false;
            };
            timer.Start();
            Dispatcher.PushFrame(frame);
        }
    }
}
