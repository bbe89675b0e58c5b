// Stands in for the VSTO runtime's loader contract (Microsoft.VisualStudio.Tools.Applications.Runtime): the
// attribute that marks an add-in's entry class and the interfaces the loader drives it through.
using System;

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StartupObjectAttribute : Attribute
    {
        public StartupObjectAttribute(int index)
        {
        }
    }

    public interface IEntryPoint
    {
        void Initialize();

        void FinishInitialization();

        void OnShutdown();
    }

    public interface IAddInExtension
    {
        object RequestService(Guid serviceGuid);
    }
}
