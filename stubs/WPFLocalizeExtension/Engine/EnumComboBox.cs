// Stand-in for WPFLocalizeExtension (not served by any registry): a combo box offering the values of an enum.
using System;
using System.Windows;
using System.Windows.Controls;

namespace WPFLocalizeExtension.Engine
{
    public class EnumComboBox : ComboBox
    {
        public static readonly DependencyProperty TypeProperty = DependencyProperty.Register(nameof(Type), typeof(Type), typeof(EnumComboBox),
            new PropertyMetadata(null, (d, e) => ((EnumComboBox)d).ItemsSource = e.NewValue == null ? null : Enum.GetValues((Type)e.NewValue)));

        /// <summary>
        /// The enum whose values are offered.
        /// </summary>
        public Type Type
        {
            get => (Type)GetValue(TypeProperty);
            set => SetValue(TypeProperty, value);
        }
    }
}
