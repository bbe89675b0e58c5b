// Stands in for Outlook's ribbon host: it reads the custom UI an add-in returns, gives each loaded ribbon an
// IRibbonUI, and calls the callbacks the custom UI names, by name, with an IRibbonControl for the window.
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace OutlookHost
{
    internal sealed class HostRibbonUI : IRibbonUI
    {
        private readonly string _ribbonId;

        public HostRibbonUI(string ribbonId)
        {
            _ribbonId = ribbonId;
        }

        public void Invalidate()
        {
            Console.WriteLine("  ribbon " + _ribbonId + ": the add-in invalidated every control");
        }

        public void InvalidateControl(string ControlID)
        {
            Console.WriteLine("  ribbon " + _ribbonId + ": the add-in invalidated " + ControlID);
        }
    }

    internal sealed class HostRibbonControl : IRibbonControl
    {
        public HostRibbonControl(object context)
        {
            Context = context;
        }

        public object Context { get; }
    }

    /// <summary>
    /// One loaded custom UI: the XML and the add-in object whose methods it names.
    /// </summary>
    internal sealed class LoadedRibbon
    {
        private readonly object _extensibility;
        private readonly XDocument _customUI;

        public LoadedRibbon(IRibbonExtensibility extensibility, string ribbonId)
        {
            _extensibility = extensibility;
            RibbonId = ribbonId;
            Xml = extensibility.GetCustomUI(ribbonId);
            _customUI = XDocument.Parse(Xml);
            var onLoad = (string)_customUI.Root.Attribute("onLoad");
            if (onLoad != null)
            {
                Call(onLoad, new HostRibbonUI(ribbonId));
            }
        }

        public string RibbonId { get; }

        public string Xml { get; }

        public string[] ControlIds(string elementName)
        {
            return _customUI.Descendants().Where(e => e.Name.LocalName == elementName)
                .Select(e => (string)e.Attribute("id")).Where(id => id != null).ToArray();
        }

        /// <summary>
        /// Calls the control's callback for the attribute (getVisible, getPressed, onAction, ...), or returns
        /// the fixed default Office uses when the custom UI names none.
        /// </summary>
        public object Callback(string controlId, string attribute, object context, params object[] extra)
        {
            var element = _customUI.Descendants().First(e => (string)e.Attribute("id") == controlId);
            var callback = (string)element.Attribute(attribute);
            if (callback == null)
            {
                return attribute == "getVisible" ? (object)true : null;
            }

            return Call(callback, new object[] { new HostRibbonControl(context) }.Concat(extra).ToArray());
        }

        private object Call(string name, params object[] args)
        {
            var method = _extensibility.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .First(m => m.Name == name && m.GetParameters().Length == args.Length);
            return method.Invoke(_extensibility, args);
        }
    }
}
