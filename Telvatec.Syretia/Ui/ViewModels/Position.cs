namespace Telvatec.Syretia.Ui.ViewModels
{
    /// <summary>
    /// Where a dragged row is inserted relative to the marked row of the list.
    /// </summary>
    public enum Position
    {
        No,
        Before,
        After
    }
}
