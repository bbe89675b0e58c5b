// Stand-in for System.Windows.Interactivity.IAttachedObject of the Blend SDK (no registry serves that assembly).
namespace System.Windows.Interactivity
{
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }

        void Attach(DependencyObject dependencyObject);

        void Detach();
    }
}
