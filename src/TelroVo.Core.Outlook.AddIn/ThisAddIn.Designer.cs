using System;
using System.Security.Permissions;
using Microsoft.Office.Tools.Outlook;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

namespace TelroVo.Core.KleosOutlookAddIn
{
    /// <summary>
    /// The designer part of the add-in: the constructor the VSTO runtime calls, and the Outlook Application
    /// taken from the host when the add-in is loaded.
    /// </summary>
    [StartupObject(0)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public sealed partial class ThisAddIn : OutlookAddInBase
    {
        internal Microsoft.Office.Interop.Outlook.Application Application;

        public ThisAddIn(Factory factory, IServiceProvider serviceProvider)
            : base(factory, serviceProvider, "AddIn", "ThisAddIn")
        {
        }

        protected override void Initialize()
        {
            base.Initialize();
            Application = GetHostItem<Microsoft.Office.Interop.Outlook.Application>(typeof(Microsoft.Office.Interop.Outlook.Application), "Application");
        }

        protected override void FinishInitialization()
        {
            InternalStartup();
            OnStartup();
        }
    }
}
