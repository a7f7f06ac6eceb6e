// Stand-in for System.Windows.Interactivity (Blend behaviours, not served by any registry): an object that attaches to an element.
namespace System.Windows.Interactivity
{
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }

        void Attach(DependencyObject dependencyObject);

        void Detach();
    }
}
