/*
 * Holds inclusive integer bounds as dependency properties so XAML can bind them. A ValidationRule
 * is not a DependencyObject, so RangeValidationRule reads its limits from this object instead.
 */
using System.Windows;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.ValidationRules
{
    public class Range : DependencyObject
    {
        /// <summary>
        /// With the defaults int.MinValue and int.MaxValue, each side stays open until it is set.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(int), typeof(Range),
                new FrameworkPropertyMetadata(int.MinValue));

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(int), typeof(Range),
                new FrameworkPropertyMetadata(int.MaxValue));

        public int MinValue
        {
            get { return (int)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public int MaxValue
        {
            get { return (int)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }
    }
}
