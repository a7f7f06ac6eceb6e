// Stand-in for AvalonDock (docking library, not served by any registry): what the serializer asks about each content it reads.
using System.ComponentModel;

namespace AvalonDock.Layout.Serialization
{
    /// <summary>
    /// Content starts as the content the manager showed under the same ContentId; setting Cancel
    /// drops the content from the read layout.
    /// </summary>
    public class LayoutSerializationCallbackEventArgs : CancelEventArgs
    {
        public LayoutSerializationCallbackEventArgs(LayoutContent model, object previousContent)
        {
            Model = model;
            Content = previousContent;
        }

        public LayoutContent Model { get; }

        public object Content { get; set; }
    }
}
