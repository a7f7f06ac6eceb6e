/*
 * Stores the params annotations as a get-only array; calling with no arguments gives an empty
 * array.
 */
using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic
{
  public class AnnotationsAddedEvent
  {
    public AnnotationsAddedEvent(params DocumentAnnotation[] annotations)
    {
      Annotations = annotations;
    }

    public DocumentAnnotation[] Annotations { get; }
  }
}
