using System;
using System.Collections.Generic;

namespace Telvatec.Syretia.Viewer.ViewModels
{
  /// <summary>
  /// An inspection plan version of the open project with its documents; the top level of the project tree.
  /// </summary>
  public class InspectionPlanViewModel
  {
    public Guid Id { get; set; }

    public string Name { get; set; }

    public string Version { get; set; }

    public List<Document> Documents { get; set; }
  }
}
