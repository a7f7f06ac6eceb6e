// Stand-in for Xceed.Wpf.Toolkit (not served by any registry): DoubleUpDown, a text box for a
// number with buttons and arrow keys that step it by Increment within Minimum and Maximum.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    public class DoubleUpDown : ContentControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double?), typeof(DoubleUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DoubleUpDown)d).ShowValue()));

        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(nameof(Increment), typeof(double?), typeof(DoubleUpDown), new PropertyMetadata(1d));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(nameof(Minimum), typeof(double?), typeof(DoubleUpDown), new PropertyMetadata(double.MinValue));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(nameof(Maximum), typeof(double?), typeof(DoubleUpDown), new PropertyMetadata(double.MaxValue));

        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register(nameof(FormatString), typeof(string), typeof(DoubleUpDown),
            new PropertyMetadata(string.Empty, (d, e) => ((DoubleUpDown)d).ShowValue()));

        private readonly TextBox _textBox = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };

        public DoubleUpDown()
        {
            var up = new RepeatButton { Content = "\u25B4", Padding = new Thickness(2, 0, 2, 0) };
            var down = new RepeatButton { Content = "\u25BE", Padding = new Thickness(2, 0, 2, 0) };
            up.Click += (s, e) => Step(true);
            down.Click += (s, e) => Step(false);

            var buttons = new UniformGrid { Rows = 2, Columns = 1 };
            buttons.Children.Add(up);
            buttons.Children.Add(down);
            DockPanel.SetDock(buttons, Dock.Right);

            var panel = new DockPanel();
            panel.Children.Add(buttons);
            panel.Children.Add(_textBox);
            Content = panel;

            _textBox.LostFocus += (s, e) => CommitText();
            _textBox.PreviewKeyDown += OnTextBoxPreviewKeyDown;
            _textBox.SetBinding(IsEnabledProperty, new Binding(nameof(IsEnabled)) { Source = this });
        }

        public double? Value
        {
            get => (double?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public double? Increment
        {
            get => (double?)GetValue(IncrementProperty);
            set => SetValue(IncrementProperty, value);
        }

        public double? Minimum
        {
            get => (double?)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double? Maximum
        {
            get => (double?)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public string FormatString
        {
            get => (string)GetValue(FormatStringProperty);
            set => SetValue(FormatStringProperty, value);
        }

        public string Text => _textBox.Text;

        /// <summary>
        /// Empty text gives null; text that is no number in the current culture throws.
        /// </summary>
        protected virtual double? ConvertTextToValue(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            return double.Parse(text, NumberStyles.Any, CultureInfo.CurrentCulture);
        }

        protected virtual string ConvertValueToText()
        {
            return Value?.ToString(FormatString, CultureInfo.CurrentCulture) ?? string.Empty;
        }

        protected virtual double IncrementValue(double value, double increment)
        {
            return value + increment;
        }

        protected virtual double DecrementValue(double value, double increment)
        {
            return value - increment;
        }

        private void OnTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                    Step(true);
                    e.Handled = true;
                    break;
                case Key.Down:
                    Step(false);
                    e.Handled = true;
                    break;
                case Key.Enter:
                    CommitText();
                    break;
            }
        }

        private void Step(bool up)
        {
            CommitText();
            var value = Value ?? 0d;
            var increment = Increment ?? 1d;
            Value = CoerceToRange(up ? IncrementValue(value, increment) : DecrementValue(value, increment));
        }

        /// <summary>
        /// Text that is no number leaves the value as it was and shows it again.
        /// </summary>
        private void CommitText()
        {
            try
            {
                var value = ConvertTextToValue(_textBox.Text);
                Value = value.HasValue ? CoerceToRange(value.Value) : (double?)null;
            }
            catch (FormatException)
            {
                // The last valid value is shown again below.
            }

            ShowValue();
        }

        private double CoerceToRange(double value)
        {
            return Math.Max(Minimum ?? double.MinValue, Math.Min(Maximum ?? double.MaxValue, value));
        }

        private void ShowValue()
        {
            _textBox.Text = ConvertValueToText();
        }
    }
}
