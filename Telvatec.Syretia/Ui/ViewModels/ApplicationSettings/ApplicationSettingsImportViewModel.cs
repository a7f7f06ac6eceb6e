/*
 * Loads three import settings and the ICP id mapping from the settings manager and master data
 * into an editable page, and SaveSettings writes them back. Initialize must run first: it creates
 * the validator, builds the rows and wires the add and delete commands. Each row's
 * ValidationChanged goes to OnItemValidationChanged. That handler keeps
 * AggregatedValidationResults in step with the rows that have errors and revalidates the page, so
 * the page's error text covers the rows too.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Telvatec.Syretia.Ui.ViewModels.Interfaces;
using Telvatec.Syretia.Ui.ViewModels.Validators;
using Ninject;

namespace Telvatec.Syretia.Ui.ViewModels.ApplicationSettings
{
    /// <summary>
    /// The import page of the application settings: notifications and defaults of the drawing
    /// import and the mapping of ICP ids to special categories and tags.
    /// </summary>
    public class ApplicationSettingsImportViewModel : ValidationViewModelBase, IAmSettingPage
    {
        /// <summary>
        /// The ICP ids 0 and 1 always map to the common and the special characteristic.
        /// </summary>
        private const int FirstFreeIcpId = 2;

        private ApplicationSettingsImportValidator _validator;
        private bool _suppressFontReplacementNotification;
        private bool _autoExplodeEnabled;
        private bool _rasterImport;
        private CategoryMapperListItemViewModel _selectedItem;

        [Inject]
        public ISettingsManager SettingsManager { get; set; }

        [Inject]
        public ILocalization Localization { get; set; }

        [Inject]
        public IMasterData MasterData { get; set; }

        public ObservableCollection<CategoryMapperListItemViewModel> IdItems { get; } = new ObservableCollection<CategoryMapperListItemViewModel>();

        public IList<SpecialCategory> SpecialCategories { get; private set; }

        public IList<CharacteristicTag> CharacteristicTags { get; private set; }

        public CategoryMapperListItemViewModel SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }

        public bool SuppressFontReplacementNotification
        {
            get => _suppressFontReplacementNotification;
            set => SetProperty(ref _suppressFontReplacementNotification, value);
        }

        public bool AutoExplodeEnabled
        {
            get => _autoExplodeEnabled;
            set => SetProperty(ref _autoExplodeEnabled, value);
        }

        public bool RasterImport
        {
            get => _rasterImport;
            set => SetProperty(ref _rasterImport, value);
        }

        public ICommand AddItemCommand { get; private set; }

        public ICommand DeleteItemCommand { get; private set; }

        public override void Initialize()
        {
            base.Initialize();

            // This must come before the row loop. AddItem validates each row, the row's
            // ValidationChanged calls ValidateAllProperties, and that uses this validator.
            _validator = new ApplicationSettingsImportValidator(Localization);
            SuppressFontReplacementNotification = SettingsManager.Settings.SuppressFontReplacementNotification.Value;
            AutoExplodeEnabled = SettingsManager.Settings.AutoExplodeNestedGeometry.Value;
            RasterImport = SettingsManager.Settings.DefaultImportPdfAsRasterImage.Value;

            SpecialCategories = MasterData.LoadSpecialCategories().ToList();
            CharacteristicTags = MasterData.LoadCharacteristicTags().ToList();

            // One row per ICP id that a category maps; its tags are those that map the same id.
            foreach (var category in SpecialCategories)
            {
                // A null MappedIcpIds is treated as an empty string. Each id it yields gives one
                // row, enabled only for ids of FirstFreeIcpId and above. The row's tags are those
                // whose own id list yields the same id.
                foreach (var icpId in (category.MappedIcpIds ?? string.Empty).CsvToIntArray())
                {
                    var item = new CharacteristicIdMapperItem
                    {
                        IcpId = icpId,
                        SpecialCategory = category,
                        AssignedTagGuids = CharacteristicTags.Where(t => (t.MappedIcpIds ?? string.Empty).CsvToIntArray().Contains(icpId)).Select(t => t.Id).ToList()
                    };
                    AddItem(new CategoryMapperListItemViewModel(item, icpId >= FirstFreeIcpId, Localization));
                }
            }

            AddItemCommand = new DirectCommand(_ =>
            {
                // The new id is one above the highest in the list, or FirstFreeIcpId when the list
                // is empty: ids 0, 1 and 5 give 6, and no rows give 1 + 1 = 2. The category is
                // null when none are loaded, and SaveSettings leaves such a row out.
                var item = new CharacteristicIdMapperItem
                {
                    IcpId = IdItems.Select(i => i.IcpId).DefaultIfEmpty(FirstFreeIcpId - 1).Max() + 1,
                    SpecialCategory = SpecialCategories.FirstOrDefault(),
                    AssignedTagGuids = new List<System.Guid>()
                };
                AddItem(new CategoryMapperListItemViewModel(item, true, Localization));
                ValidateAllProperties();
            });
            // Enabled only while the selected row is enabled, so the rows of ids 0 and 1 cannot be
            // deleted.
            DeleteItemCommand = new DirectCommand(_ =>
            {
                // Detaching first stops the removed row from revalidating the page later. Removing
                // it from AggregatedValidationResults drops its errors from the page's message
                // before the page is revalidated.
                SelectedItem.ValidationChanged -= OnItemValidationChanged;
                AggregatedValidationResults.Remove(SelectedItem);
                IdItems.Remove(SelectedItem);
                ValidateAllProperties();
            }, _ => SelectedItem is { IsEnabled: true });

            ValidateAllProperties();
        }

        private void AddItem(CategoryMapperListItemViewModel item)
        {
            // Subscribes before validating, so the row's first validation already reaches
            // OnItemValidationChanged and a row with errors enters AggregatedValidationResults.
            item.ValidationChanged += OnItemValidationChanged;
            IdItems.Add(item);
            item.ValidateAllProperties();
        }

        private void OnItemValidationChanged(ValidationViewModelBase item)
        {
            // Updates the list of rows with errors first, so the aggregated message built next
            // includes this row's current errors.
            ValidateSubItems(item);
            ValidateAllProperties();
        }

        public override void ValidateAllProperties()
        {
            // The page's own result is set before the messages are joined and before the base
            // reports it. The joined messages include those of the rows with errors.
            ValidationResult = _validator.Validate(this);
            AggregatedErrorMessages = GetAggregatedErrorMessages(true);
            base.ValidateAllProperties();
        }

        public void SaveSettings()
        {
            SettingsManager.Settings.SuppressFontReplacementNotification.Value = SuppressFontReplacementNotification;
            SettingsManager.Settings.AutoExplodeNestedGeometry.Value = AutoExplodeEnabled;
            SettingsManager.Settings.DefaultImportPdfAsRasterImage.Value = RasterImport;
            // Rows without a special category are left out. The rows' Item objects are handed over
            // with their edits.
            MasterData.SaveCharacteristicIdMapperItems(IdItems.Where(i => i.SpecialCategory != null).Select(i => i.Item));
        }
    }
}
