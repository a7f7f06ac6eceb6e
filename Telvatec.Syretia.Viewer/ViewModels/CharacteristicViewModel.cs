using System.Collections.Generic;
using Telvatec.Syretia.CrossCutting.DataClasses.ExportModel;
using Telvatec.Syretia.Ui.SharedViewModels;

namespace Telvatec.Syretia.Viewer.ViewModels
{
  /// <summary>
  /// A characteristic of a document with its localized class and category, its tags and its stamp.
  /// </summary>
  public class CharacteristicViewModel
  {
    public CharacteristicModel Characteristic { get; set; }

    public TranslatedItem Class { get; set; }

    public TranslatedItem Category { get; set; }

    public List<TagModel> Tags { get; set; }

    public StampViewModel Stamp { get; set; }
  }
}
