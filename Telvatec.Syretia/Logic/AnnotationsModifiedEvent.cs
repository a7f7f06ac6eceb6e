/*
 * Keeps the modified-annotation collection by reference, uncopied and unchecked, so later changes
 * to it show through here.
 */
using System.Collections.Generic;
using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic
{
  public class AnnotationsModifiedEvent
  {
    public AnnotationsModifiedEvent(ICollection<DocumentAnnotation> modifiedAnnotations)
    {
      ModifiedAnnotations = modifiedAnnotations;
    }

    public ICollection<DocumentAnnotation> ModifiedAnnotations { get; }
  }
}
