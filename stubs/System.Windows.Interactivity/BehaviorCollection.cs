// Stand-in for System.Windows.Interactivity (Blend behaviours, not served by any registry): the Behavior list of an element.
namespace System.Windows.Interactivity
{
    public sealed class BehaviorCollection : AttachableCollection<Behavior>
    {
        protected override Freezable CreateInstanceCore()
        {
            return new BehaviorCollection();
        }
    }
}
