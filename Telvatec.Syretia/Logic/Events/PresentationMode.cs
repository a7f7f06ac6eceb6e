namespace Telvatec.Syretia.Logic.Events
{
  /// <summary>
  /// The part of the characteristic list to keep in view after the sort numbers changed.
  /// </summary>
  public enum PresentationMode
  {
    TopVisible,
    BottomVisible,
  }
}
