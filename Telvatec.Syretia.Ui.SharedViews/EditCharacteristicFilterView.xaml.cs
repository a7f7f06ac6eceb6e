using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Telvatec.Syretia.Ui.SharedViewModels;

namespace Telvatec.Syretia.Ui.SharedViews
{
    /// <summary>
    /// Edits a filter: its mode and the classes, special categories and tags it looks for. Each
    /// box ticked or cleared changes the id lists of Filter.Root.Filter at once.
    /// </summary>
    public partial class EditCharacteristicFilterView : UserControl
    {
        public static readonly DependencyProperty FilterProperty = DependencyProperty.Register(
            nameof(Filter), typeof(UiFilter), typeof(EditCharacteristicFilterView), new PropertyMetadata(null, (d, e) => ((EditCharacteristicFilterView)d).OnFilterChanged((UiFilter)e.OldValue, (UiFilter)e.NewValue)));

        public static readonly DependencyProperty MetaDataProperty = DependencyProperty.Register(
            nameof(MetaData), typeof(FilterMetaData), typeof(EditCharacteristicFilterView), new PropertyMetadata(null, (d, e) => ((EditCharacteristicFilterView)d).FillLists()));

        public EditCharacteristicFilterView()
        {
            InitializeComponent();
            ModeComboBox.ItemsSource = Enum.GetValues(typeof(FilterModes));
        }

        public UiFilter Filter
        {
            get => (UiFilter)GetValue(FilterProperty);
            set => SetValue(FilterProperty, value);
        }

        /// <summary>
        /// The classes, special categories and tags offered.
        /// </summary>
        public FilterMetaData MetaData
        {
            get => (FilterMetaData)GetValue(MetaDataProperty);
            set => SetValue(MetaDataProperty, value);
        }

        /// <summary>
        /// Opening a saved filter replaces Filter.Root, so the boxes are filled again from the new
        /// root.
        /// </summary>
        private void OnFilterChanged(UiFilter oldFilter, UiFilter newFilter)
        {
            if (oldFilter != null)
            {
                oldFilter.PropertyChanged -= OnRootChanged;
            }

            if (newFilter != null)
            {
                newFilter.PropertyChanged += OnRootChanged;
            }

            FillLists();
        }

        private void OnRootChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(UiFilter.Root))
            {
                FillLists();
            }
        }

        private void FillLists()
        {
            ClassList.Items.Clear();
            SpecialCategoryList.Items.Clear();
            TagList.Items.Clear();
            if (Filter == null || MetaData == null)
            {
                return;
            }

            foreach (var item in MetaData.CharacteristicClasses)
            {
                ClassList.Items.Add(CreateCheckBox(item.FriendlyName, item.Id, node => node.ClassIds));
            }

            foreach (var item in MetaData.SpecialCategories)
            {
                SpecialCategoryList.Items.Add(CreateCheckBox(item.FriendlyName, item.Id, node => node.SpecialCategoryIds));
            }

            foreach (var item in MetaData.CharacteristicTags)
            {
                TagList.Items.Add(CreateCheckBox(item.FriendlyName, item.Id, node => node.CharacteristicTagIds));
            }
        }

        private CheckBox CreateCheckBox(string text, Guid id, Func<CrossCutting.DataModel.ExportFilterNode, List<Guid>> ids)
        {
            var checkBox = new CheckBox { Content = text, IsChecked = ids(Filter.Root.Filter).Contains(id) };
            checkBox.Checked += (s, e) => Change(ids, id, true);
            checkBox.Unchecked += (s, e) => Change(ids, id, false);
            return checkBox;
        }

        /// <summary>
        /// The changed criteria are set as a new filter node, which the characteristic list hears
        /// of through Filter.Root and so shows the filtered characteristics anew.
        /// </summary>
        private void Change(Func<CrossCutting.DataModel.ExportFilterNode, List<Guid>> ids, Guid id, bool add)
        {
            var node = Filter.Root.Filter.Clone();
            ids(node).Remove(id);
            if (add)
            {
                ids(node).Add(id);
            }

            Filter.Root.Filter = node;
        }
    }
}
