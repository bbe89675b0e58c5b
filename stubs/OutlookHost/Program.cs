// Stands in for Outlook running the add-in: it builds an in-memory Outlook from mail files, loads the add-in
// through the VSTO stand-in as Outlook's add-in loader does, and drives it (start, ribbons, selection, send,
// shutdown), printing what the add-in answers at each step. The add-in's own log lines print with "Kleos:".
// What the add-in's shells hold is read from the add-in's private fields, as a debugger would show it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using TelroVo.Core.KleosOutlookAddIn;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.ViewModel;

namespace OutlookHost
{
    internal static class Program
    {
        private static readonly string[] RibbonIds =
        {
            "Microsoft.Outlook.Explorer", "Microsoft.Outlook.Mail.Read", "Microsoft.Outlook.Mail.Compose", "Microsoft.Mso.IMLayerUI"
        };

        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: OutlookHost.exe <mail file> [<mail file> ...]");
                Console.Error.WriteLine("  a mail file: From:, To:, Cc: and Subject: lines, an empty line, then the body");
                return 2;
            }

            if (AppDomain.CurrentDomain.IsDefaultAppDomain())
            {
                // Outlook's add-in loader runs an add-in in an application domain of its own, configured by the
                // add-in's configuration file. The host runs there too: its Outlook objects are plain .NET objects.
                var folder = AppDomain.CurrentDomain.BaseDirectory;
                // Outlook's loader starts the add-in through the VSTO runtime rather than by
                // running an executable; here the host runs its own Main again inside the new
                // domain, where this branch is skipped, and returns that run's exit code.
                var setup = new AppDomainSetup { ApplicationBase = folder, ConfigurationFile = Path.Combine(folder, "TelroVo.Core.Outlook.AddIn.dll.config") };
                return AppDomain.CreateDomain("TelroVo.Core.Outlook.AddIn", null, setup).ExecuteAssembly(typeof(Program).Assembly.Location, args);
            }

            Trace.Listeners.Add(new ConsoleTraceListener());
            SynchronizationContext.SetSynchronizationContext(new UiThreadContext(Dispatcher.CurrentDispatcher));

            var session = new HostNameSpace(new HostRecipient("Office", "office@example.com", OlMailRecipientType.olTo));
            var explorer = new HostExplorer(session.Inbox);
            var outlook = new HostApplication(session, explorer);
            var mails = args.Select(path => ReadMail(outlook, path)).ToArray();
            foreach (var mail in mails)
            {
                session.Inbox.HostItems.Add(mail);
            }

            explorer.Select(mails[0]);

            Step("Start: the add-in is loaded");
            var assembly = Assembly.Load("TelroVo.Core.Outlook.AddIn");
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                Console.WriteLine("  the add-in's WPF types do not load: Mono has no WPF");
                types = e.Types.Where(t => t != null).ToArray();
            }

            var startupType = types.Single(t => t.GetCustomAttributes(typeof(StartupObjectAttribute), false).Any());
            var addin = (OutlookAddInBase)Activator.CreateInstance(startupType, new Factory(), new HostServices(outlook));
            var entryPoint = (IEntryPoint)addin;
            entryPoint.Initialize();
            entryPoint.FinishInitialization();
            Pump();
            Console.WriteLine("  task panes made by the add-in: " + addin.CustomTaskPanes.Count);
            ShowShell("the main window's", Shells(addin).First());

            Step("Ribbons: the custom UI of each ribbon");
            var extensibility = (IRibbonExtensibility)((IAddInExtension)addin).RequestService(typeof(IRibbonExtensibility).GUID);
            var ribbons = RibbonIds.ToDictionary(id => id, id => new LoadedRibbon(extensibility, id));
            foreach (var ribbon in ribbons.Values)
            {
                Console.WriteLine("-- " + ribbon.RibbonId);
                Console.WriteLine(ribbon.Xml.Trim());
            }

            var explorerRibbon = ribbons["Microsoft.Outlook.Explorer"];
            Step("Selection: \"" + mails[0].Subject + "\"");
            ShowKleosButton(explorerRibbon, explorer);

            Step("The Kleos button is clicked");
            explorerRibbon.Callback("KleosButton", "onAction", explorer, true);
            Pump();
            Console.WriteLine("  the pane would show the shell's page, which is WPF, which Mono lacks: not shown");
            ShowKleosButton(explorerRibbon, explorer);
            ShowShell("the main window's", Shells(addin).First());

            Step("Selection changes to " + mails.Length + " mail(s)");
            explorer.Select(mails);
            Pump();
            ShowKleosButton(explorerRibbon, explorer);
            ShowShell("the main window's", Shells(addin).First());

            Step("A reply is written in a mail window");
            var reply = (HostMailItem)outlook.CreateItem(OlItemType.olMailItem);
            reply.Subject = "RE: " + mails[0].Subject;
            reply.Recipients.Add(mails[0].SenderName + " <" + mails[0].SenderEmailAddress + ">");
            reply.Body = "Thank you, received.";
            reply.Display(false);
            Pump();
            var inspector = outlook.HostInspectors.Cast<HostInspector>().Last();
            ShowKleosButton(ribbons["Microsoft.Outlook.Mail.Compose"], inspector);
            var replyShell = Shells(addin).Last();
            ShowShell("the mail window's", replyShell);

            Step("The reply is sent and filed");
            Console.WriteLine("  the new-mail page sends and files once the user is signed in, which needs the firm's server;");
            Console.WriteLine("  the host does what the page does: it sends through the mail the add-in handed the page, with a");
            Console.WriteLine("  filing callback that reports instead of uploading");
            var replyInfo = replyShell.EnvironmentVM.MailItem;
            var filed = false;
            replyInfo.MailItemWrappedInfo.SendMail(replyInfo, mail =>
            {
                filed = true;
                Console.WriteLine("  filing callback ran for " + Describe(mail));
                mail.MailItemWrappedInfo.Save(mail.MailFormat, mail.IsDraft);
                Console.WriteLine("  it saved the mail to upload, from Sent Items' copy " + session.SentItems.HostItems.Last().EntryID + ": "
                    + string.Join(" | ", File.ReadAllLines(mail.MailItemWrappedInfo.Path).Take(2)));
                return Task.FromResult(true);
            });
            Pump();
            Console.WriteLine("  the mail sent has moved on: " + reply.Moved + "; filing callback run: " + filed + "; callbacks waiting: "
                + ((ThisAddIn)addin).MailInSending.Count + "; mails in Sent Items: " + session.SentItems.Items.Count);
            ShowShell("the main window's", Shells(addin).First());

            Step("Shutdown");
            entryPoint.OnShutdown();
            Console.WriteLine("  add-in handlers left on Outlook's events: " + outlook.Handlers + "; shells left: " + Shells(addin).Count());
            return 0;
        }

        private static IEnumerable<ShellViewModel> Shells(OutlookAddInBase addin)
        {
            var shells = (IDictionary<Guid, IShellViewModel>)typeof(ThisAddIn).GetField("_shells", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(addin);
            return shells.Values.Cast<ShellViewModel>().ToList();
        }

        private static void ShowShell(string window, ShellViewModel shell)
        {
            Console.WriteLine("  " + window + " shell shows " + (shell.Content?.GetType().Name ?? "no page") + " (signed in: " + shell.IsLogged
                + "); its environment's current mail: " + Describe(shell.EnvironmentVM.MailItem));
        }

        private static string Describe(MailItemInfo mail)
        {
            return mail == null ? "none" : "\"" + mail.Subject + "\" from " + mail.From?.Email + ", to " + string.Join(", ", mail.TO.Select(r => r.Email))
                + (mail.CC.Count == 0 ? string.Empty : ", cc " + string.Join(", ", mail.CC.Select(r => r.Email)))
                + (mail.IsNewMail ? ", new" : ", received") + (mail.ThreadID == null ? string.Empty : ", thread " + mail.ThreadID);
        }

        private static void Step(string title)
        {
            Console.WriteLine();
            Console.WriteLine("== " + title);
        }

        private static void ShowKleosButton(LoadedRibbon ribbon, object window)
        {
            var group = ribbon.ControlIds("group").Single();
            var button = ribbon.ControlIds("toggleButton").Single();
            var image = ribbon.Callback(button, "getImage", window) as System.Drawing.Image;
            Console.WriteLine("  " + ribbon.RibbonId + ": " + group + " visible " + ribbon.Callback(group, "getVisible", window)
                + ", " + button + " pressed " + ribbon.Callback(button, "getPressed", window)
                + ", image " + (image == null ? "none" : image.Width + "x" + image.Height));
        }

        /// <summary>
        /// Lets the UI thread run what is due on it (the add-in's timers and posted work), as Outlook's message
        /// loop does between user actions.
        /// </summary>
        private static void Pump()
        {
            var frame = new DispatcherFrame();
            // Outlook's message loop keeps running, but this one stops after a fixed 800 ms, so a
            // timer or posted work not due by then waits for the next Pump, and nothing posted
            // runs between Pump calls.
            var stop = new DispatcherTimer(DispatcherPriority.Background, Dispatcher.CurrentDispatcher) { Interval = TimeSpan.FromMilliseconds(800) };
            stop.Tick += (sender, e) =>
            {
                stop.Stop();
                frame.Continue = false;
            };
            stop.Start();
            Dispatcher.PushFrame(frame);
        }

        private static HostMailItem ReadMail(HostApplication outlook, string path)
        {
            var lines = File.ReadAllLines(path);
            var headerCount = Array.IndexOf(lines, string.Empty);
            if (headerCount < 0)
            {
                headerCount = lines.Length;
            }

            string Header(string name) => lines.Take(headerCount)
                .Where(l => l.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase))
                .Select(l => l.Substring(name.Length + 1).Trim()).FirstOrDefault() ?? string.Empty;

            var from = Header("From");
            var start = from.IndexOf('<');
            var senderName = start < 0 ? from : from.Substring(0, start).Trim();
            var senderAddress = start < 0 ? from : from.Substring(start + 1).TrimEnd('>', ' ');
            var body = string.Join(System.Environment.NewLine, lines.Skip(headerCount + 1));
            var mail = new HostMailItem(outlook, senderName, senderAddress, Header("Subject"), body, true);
            AddRecipients(mail, Header("To"), OlMailRecipientType.olTo);
            AddRecipients(mail, Header("Cc"), OlMailRecipientType.olCC);
            return mail;
        }

        private static void AddRecipients(HostMailItem mail, string header, OlMailRecipientType type)
        {
            foreach (var address in header.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                mail.Recipients.Add(address.Trim()).Type = (int)type;
            }
        }

        /// <summary>
        /// Outlook's UI thread as the add-in finds it: work posted to it runs when the thread is free.
        /// </summary>
        private sealed class UiThreadContext : SynchronizationContext
        {
            private readonly Dispatcher _dispatcher;

            public UiThreadContext(Dispatcher dispatcher)
            {
                _dispatcher = dispatcher;
            }

            /// <summary>
            /// Only Post goes through the dispatcher. Send and CreateCopy are left to the base
            /// SynchronizationContext, so Send runs the callback at once on the calling thread, and
            /// a copy posts to the thread pool. WPF's DispatcherSynchronizationContext, by
            /// contrast, hands both to the dispatcher.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                _dispatcher.BeginInvoke(DispatcherPriority.Normal, d, state);
            }
        }

        private sealed class HostServices : IServiceProvider
        {
            private readonly Application _application;

            public HostServices(Application application)
            {
                _application = application;
            }

            public object GetService(Type serviceType)
            {
                return serviceType == typeof(Application) ? _application : null;
            }
        }
    }
}
