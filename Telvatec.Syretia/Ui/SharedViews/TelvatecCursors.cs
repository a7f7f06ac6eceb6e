using System.Windows.Input;

namespace Telvatec.Syretia.Ui.SharedViews
{
    /// <summary>
    /// The cursors of the tools on the drawing, taken from the cursors of the system.
    /// </summary>
    public static class TelvatecCursors
    {
        public static Cursor Cross => Cursors.Cross;

        public static Cursor PointingHand => Cursors.Hand;

        public static Cursor GrabHand => Cursors.Hand;

        public static Cursor GrabbingHand => Cursors.ScrollAll;

        public static Cursor AddTag => Cursors.Pen;

        public static Cursor MoveStamps => Cursors.SizeAll;

        public static Cursor StampMerge => Cursors.UpArrow;
    }
}
