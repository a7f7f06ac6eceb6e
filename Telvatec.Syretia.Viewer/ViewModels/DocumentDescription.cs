using System;
using System.Collections.Generic;
using System.Linq;
using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Viewer.ViewModels
{
  /// <summary>
  /// What the conversion of one document needs: its files, keyed by the document version id, the
  /// stamp id of each CAD handle, and the document they belong to (null when none matches).
  /// </summary>
  public class DocumentDescription
  {
    public Dictionary<string, Guid> Guid4Handles { get; set; }

    public IGrouping<Guid, DocumentBinary> Binaries { get; set; }

    public Document Model { get; set; }
  }
}
