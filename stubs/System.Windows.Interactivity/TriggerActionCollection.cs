// Stand-in for System.Windows.Interactivity (Blend behaviours, not served by any registry): the TriggerAction list of an element.
namespace System.Windows.Interactivity
{
    public sealed class TriggerActionCollection : AttachableCollection<TriggerAction>
    {
        protected override Freezable CreateInstanceCore()
        {
            return new TriggerActionCollection();
        }
    }
}
