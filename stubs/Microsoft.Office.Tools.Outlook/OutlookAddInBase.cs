// Stands in for the VSTO runtime's Microsoft.Office.Tools.Outlook.OutlookAddInBase: the base of an Outlook
// add-in's ThisAddIn. The host drives it through IEntryPoint (load, start, shutdown) and IAddInExtension
// (the ribbon), as the VSTO loader does inside Outlook.
using System;
using Microsoft.Office.Core;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

namespace Microsoft.Office.Tools.Outlook
{
    public abstract class OutlookAddInBase : IEntryPoint, IAddInExtension
    {
        private readonly Factory _factory;
        private readonly IServiceProvider _hostContext;

        protected OutlookAddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            _factory = factory;
            _hostContext = serviceProvider;
        }

        public event EventHandler Startup;

        public event EventHandler Shutdown;

        public CustomTaskPaneCollection CustomTaskPanes { get; private set; }

        protected virtual void Initialize()
        {
            CustomTaskPanes = _factory.CreateCustomTaskPaneCollection();
        }

        protected virtual void FinishInitialization()
        {
        }

        protected virtual void OnStartup()
        {
            Startup?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnShutdown()
        {
            Shutdown?.Invoke(this, EventArgs.Empty);
            CustomTaskPanes?.Dispose();
        }

        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return null;
        }

        protected T GetHostItem<T>(Type hostItemType, string primaryCookie)
        {
            return (T)_hostContext.GetService(hostItemType);
        }

        void IEntryPoint.Initialize()
        {
            Initialize();
        }

        void IEntryPoint.FinishInitialization()
        {
            FinishInitialization();
        }

        void IEntryPoint.OnShutdown()
        {
            OnShutdown();
        }

        object IAddInExtension.RequestService(Guid serviceGuid)
        {
            return serviceGuid == typeof(IRibbonExtensibility).GUID ? CreateRibbonExtensibilityObject() : null;
        }
    }
}
