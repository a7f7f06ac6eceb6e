using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Ui.ViewModels.Events
{
    /// <summary>
    /// Asks the workspace to compare the target document version with the source one.
    /// </summary>
    public class StartCompareEvent
    {
        public StartCompareEvent(DocumentVersion source, DocumentVersion target)
        {
            Source = source;
            Target = target;
        }

        public DocumentVersion Source { get; }

        public DocumentVersion Target { get; }
    }
}
