/*
 * Wraps annotations passed as params; an explicit null argument is stored as a null array.
 */
using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic
{
  public class AnnotationsDeletedEvent
  {
    public AnnotationsDeletedEvent(params DocumentAnnotation[] annotations)
    {
      Annotations = annotations;
    }

    public DocumentAnnotation[] Annotations { get; }
  }
}
