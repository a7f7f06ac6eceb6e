/*
 * Plain class with the same member names as IconBase but fixed values, so bindings to those names
 * resolve without a control instance.
 */
using System.Windows.Media;

namespace Telvatec.Syretia.Ui.SharedViews.Icons
{
    public class IconDummy
    {
        /// <summary>
        /// Each read builds a new brush.
        /// </summary>
        public Brush BackgroundColor => new SolidColorBrush(Colors.White);
        public Brush StrokeColor => new SolidColorBrush(Colors.Black);
        public Brush ExtraColor => new SolidColorBrush(Colors.DarkTurquoise);
        public Brush Color2 => new SolidColorBrush(Colors.Orange);
        public Brush Color3 => new SolidColorBrush(Colors.Green);
        public bool CultureDe => true;
    }
}
