// Stand-in for WPFLocalizeExtension (not served by any registry): the Loc markup extension. Bound to a dependency
// property, the text follows LocalizeDictionary's culture.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using WPFLocalizeExtension.Engine;

namespace WPFLocalizeExtension.Extensions
{
    [MarkupExtensionReturnType(typeof(object))]
    public class LocExtension : MarkupExtension, INotifyPropertyChanged
    {
        public LocExtension()
        {
        }

        public LocExtension(string key)
        {
            Key = key;
        }

        /// <summary>
        /// "Assembly:Dictionary:Key".
        /// </summary>
        [ConstructorArgument("key")]
        public string Key { get; set; }

        /// <summary>
        /// The text of the key in the current culture.
        /// </summary>
        public object Value => LocalizeDictionary.Instance.GetLocalizedObject(Key, LocalizeDictionary.Instance.Culture);

        public event PropertyChangedEventHandler PropertyChanged;

        public static T GetLocalizedValue<T>(string key)
        {
            return LocalizeDictionary.Instance.GetLocalizedObject(key, LocalizeDictionary.Instance.Culture) is T value ? value : default;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var target = serviceProvider?.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            if (target?.TargetProperty is DependencyProperty || target?.TargetObject is Setter)
            {
                LocalizeDictionary.Instance.CultureChanged += (s, e) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
                return new Binding(nameof(Value)) { Source = this, Mode = BindingMode.OneWay }.ProvideValue(serviceProvider);
            }

            return Value;
        }
    }
}
