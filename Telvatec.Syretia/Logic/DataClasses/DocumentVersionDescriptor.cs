using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic.DataClasses
{
  /// <summary>
  /// A file produced by an import filter: the imported source file, the resulting file and the
  /// document version that describes it.
  /// </summary>
  public class DocumentVersionDescriptor
  {
    /// <summary>
    /// The source file the result was made from.
    /// </summary>
    public string BaseFilePath { get; set; }

    /// <summary>
    /// The resulting file to add to the inspection plan version.
    /// </summary>
    public string FilePath { get; set; }

    public DocumentVersion DocumentVersion { get; set; }
  }
}
