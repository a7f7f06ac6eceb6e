namespace Telvatec.Syretia.Logic.DataClasses
{
  /// <summary>
  /// How a characteristic differs between the source and the target document version.
  /// </summary>
  public enum ChangeStateEnum
  {
    NoChange,
    Added,
    Removed,
    Changed,
  }
}
