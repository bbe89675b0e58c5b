// Stand-in for System.Windows.Interactivity.BehaviorCollection of the Blend SDK (no registry serves that assembly).
namespace System.Windows.Interactivity
{
    /// <summary>
    /// The behaviors of one element: a behavior added to the collection is attached to the element the
    /// collection belongs to, and detached when it is removed.
    /// </summary>
    public sealed class BehaviorCollection : AttachableCollection<Behavior>
    {
        internal BehaviorCollection()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return new BehaviorCollection();
        }
    }
}
