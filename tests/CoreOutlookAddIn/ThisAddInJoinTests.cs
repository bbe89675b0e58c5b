using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using OutlookHost;
using TelroVo.Core.KleosOutlookAddIn;
using TelroVo.Kleos.Outlook.Infrastractures;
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
            var session = new HostNameSpace(new HostRecipient("Office", "office@example.com", OlMailRecipientType.olTo));
            var explorer = new HostExplorer(session.Inbox);
            var outlook = new HostApplication(session, explorer);
            var mail = new HostMailItem(outlook, "Anna Berg", "anna@example.com", "Contract draft", "Please see the draft.", true);
            session.Inbox.HostItems.Add(mail);
            var hostServices = new ServiceContainer();
            hostServices.AddService(typeof(Application), outlook);
            var addin = new ThisAddIn(new Factory(), hostServices);
            IEntryPoint entryPoint = addin;

            entryPoint.Initialize();
            entryPoint.FinishInitialization();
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
