// Stand-in for System.Windows.Interactivity (Blend behaviours, not served by any registry): the TriggerBase list of an element.
namespace System.Windows.Interactivity
{
    public sealed class TriggerCollection : AttachableCollection<TriggerBase>
    {
        protected override Freezable CreateInstanceCore()
        {
            return new TriggerCollection();
        }
    }
}
