/*
 * Defines an abstract user control base that gives derived icon controls five bindable brush slots
 * and a language flag. Derived icons can bind their drawing to these properties, and callers set
 * them like any other control property. The language flag is read from the current culture rather
 * than stored.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telvatec.Syretia.Ui.SharedViewModels;

namespace Telvatec.Syretia.Ui.SharedViews.Icons
{
    [TypeDescriptionProvider(typeof(AbstractControlDescriptionProvider<IconBase, UserControl>))]
    public abstract class IconBase : UserControl
    {
        /// <summary>
        /// Registered with no metadata, so its value is null until it is set or bound; the other
        /// four brush properties follow the same pattern.
        /// </summary>
        public static readonly DependencyProperty StrokeColorProperty = DependencyProperty.Register(nameof(StrokeColor), typeof (Brush), typeof (IconBase));
        public Brush StrokeColor
        {
            get { return (Brush)GetValue(StrokeColorProperty); }
            set { SetValue(StrokeColorProperty, value); }
        }

        public static readonly DependencyProperty BackgroundColorProperty = DependencyProperty.Register(nameof(BackgroundColor), typeof(Brush), typeof(IconBase));
        public Brush BackgroundColor
        {
            get { return (Brush)GetValue(BackgroundColorProperty); }
            set { SetValue(BackgroundColorProperty, value); }
        }

        public static readonly DependencyProperty ExtraColorProperty = DependencyProperty.Register(nameof(ExtraColor), typeof(Brush), typeof(IconBase));
        public Brush ExtraColor
        {
            get { return (Brush)GetValue(ExtraColorProperty); }
            set { SetValue(ExtraColorProperty, value); }
        }

        public static readonly DependencyProperty Color2Property = DependencyProperty.Register(nameof(Color2), typeof(Brush), typeof(IconBase));
        public Brush Color2
        {
            get { return (Brush)GetValue(Color2Property); }
            set { SetValue(Color2Property, value); }
        }

        public static readonly DependencyProperty Color3Property = DependencyProperty.Register(nameof(Color3), typeof(Brush), typeof(IconBase));
        public Brush Color3
        {
            get { return (Brush)GetValue(Color3Property); }
            set { SetValue(Color3Property, value); }
        }

        /// <summary>
        /// Recomputed on every read and not a dependency property, so bindings get no notice when
        /// the culture changes; it is true for any German culture, since de-CH and de-AT both give
        /// "de".
        /// </summary>
        public bool CultureDe => System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName.Equals("de");
    }
}
