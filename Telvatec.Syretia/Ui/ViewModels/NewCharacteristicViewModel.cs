using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows;
using Ninject;

namespace Telvatec.Syretia.Ui.ViewModels
{
    /// <summary>
    /// Dialog for entering a new characteristic; offers symbol lists for insertion, keeps position
    /// and symbol-panel visibility in settings, and reports create or cancel through the dialog
    /// result.
    /// </summary>
    public class NewCharacteristicViewModel : DialogViewModel
    {
        #region ---------- Properties ----------
        private ICommand _cancelCommand;
        private ICommand _createCommand;
        #endregion

        #region ---------- ViewModel interface ----------
        /// <summary>
        /// Symbol lists are built here rather than in the constructor because the tooltips call mp,
        /// which needs the injected Localization; property injection has not run yet during
        /// construction.
        /// </summary>
        public override void Initialize()
        {
            BasicSymbols = new List<Sign>
            {
                new Sign() { Symbol = "⌀", ToolTip = mp("DiameterAlsoD") },
                new Sign() { Symbol = "□", ToolTip = mp("Square") },
                new Sign() { Symbol = "⌳", ToolTip = mp("Inclination") },
                new Sign() { Symbol = "⌲", ToolTip = mp("Cone") },
                new Sign() { Symbol = "°", ToolTip = mp("DegreeSign") },
                new Sign() { Symbol = "'", ToolTip = mp("MinuteSign") },
                new Sign() { Symbol = "\"", ToolTip = mp("SecondSign") },
                new Sign() { Symbol = "±", ToolTip = mp("PlusMinusSign") },
            };
            GdtSymbols = new List<Sign>
            {
                new Sign() { Symbol = "⏤", ToolTip = mp("Straightness") },
                new Sign() { Symbol = "⏥", ToolTip = mp("Flatness") },
                new Sign() { Symbol = "○", ToolTip = mp("Circularity") },
                new Sign() { Symbol = "⌭", ToolTip = mp("Cylindricity") },
                new Sign() { Symbol = "⌒", ToolTip = mp("ProfileOfLine") },
                new Sign() { Symbol = "⌓", ToolTip = mp("ProfileOfSurface") },
                new Sign() { Symbol = "⫽", ToolTip = mp("Parallelism") },
                new Sign() { Symbol = "⟂", ToolTip = mp("Perpendicity") },
                new Sign() { Symbol = "⦟", ToolTip = mp("Angularity") },
                new Sign() { Symbol = "⌖", ToolTip = mp("Position") },
                new Sign() { Symbol = "⌯", ToolTip = mp("Symmetry") },
                new Sign() { Symbol = "⭗", ToolTip = mp("Coaxility") },
                new Sign() { Symbol = "↗", ToolTip = mp("RunOut") },
                new Sign() { Symbol = "⌰", ToolTip = mp("TotalRunOut") },
            };
            // All circled letters share one resource key and pass the letter as parameter, so one
            // translated template serves every entry.
            AdditionalSymbols = new List<Sign>
            {
                new Sign() { Symbol = "Ⓐ", ToolTip = mp("InCircle", "A") },
                new Sign() { Symbol = "Ⓒ", ToolTip = mp("InCircle", "C") },
                new Sign() { Symbol = "Ⓔ", ToolTip = mp("InCircle", "E") },
                new Sign() { Symbol = "Ⓕ", ToolTip = mp("InCircle", "F") },
                new Sign() { Symbol = "Ⓘ", ToolTip = mp("InCircle", "I") },
                new Sign() { Symbol = "Ⓛ", ToolTip = mp("InCircle", "L") },
                new Sign() { Symbol = "Ⓜ", ToolTip = mp("InCircle", "M") },
                new Sign() { Symbol = "Ⓟ", ToolTip = mp("InCircle", "P") },
                new Sign() { Symbol = "Ⓡ", ToolTip = mp("InCircle", "R") },
                new Sign() { Symbol = "Ⓢ", ToolTip = mp("InCircle", "S") },
                new Sign() { Symbol = "Ⓣ", ToolTip = mp("InCircle", "T") },
                new Sign() { Symbol = "Ⓤ", ToolTip = mp("InCircle", "U") },
                new Sign() { Symbol = "↔", ToolTip = mp("SignBetween") },
                new Sign() { Symbol = "↧", ToolTip = mp("SignDepth") },
            };

        }
        #endregion

        #region ---------- Panel Interface ----------

        [Inject]
        public ILocalization Localization { get; set; }
        [Inject]
        public ILogging Logger { get; set; }
        [Inject]
        public ISettingsManager SettingsManager { get; set; }

        public ICollection<Sign> BasicSymbols { get; set; }
        public ICollection<Sign> GdtSymbols { get; set; }
        public ICollection<Sign> AdditionalSymbols { get; set; }

        /// <summary>
        /// Read on every access, so the title follows the localization current at the time of the
        /// call.
        /// </summary>
        public override string DialogTitle => Localization.GetLocalizedStringFromResource("UIResources", "CreateCharacteristicDialogTitle");

        /// <summary>
        /// Position is stored in settings on every set and read back on get, so the dialog reopens
        /// where it was last placed.
        /// </summary>
        public override Point TopLeft
        {
            get => SettingsManager.NewCharDlgPosition;

            set => SettingsManager.NewCharDlgPosition = value;
        }
        public string InputText
        {
            get => _inputText;
            set => SetProperty(ref _inputText, value);
        }
        /// <summary>
        /// Starts empty rather than null so bindings and the log line always have a string.
        /// </summary>
        string _inputText = "";

        /// <summary>
        /// The setting's Value is compared first so an unchanged value neither writes settings nor
        /// raises PropertyChanged.
        /// </summary>
        public bool ShowAdditionalSymbols
        {
            get => SettingsManager.Settings.NewCharDlgShowAdditionalSymbols;
            set
            {
                if (SettingsManager.Settings.NewCharDlgShowAdditionalSymbols.Value == value) return;
                SettingsManager.Settings.NewCharDlgShowAdditionalSymbols.Value = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Commands are created once on first access, so bindings always receive the same instance.
        /// </summary>
        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DirectCommand(Cancel));
        public ICommand CreateCommand => _createCommand ?? (_createCommand = new DirectCommand(CreateCharacteristic));

        #endregion

        #region ---------- Private Methods ----------

        /// <summary>
        /// Closes with a false result so the caller knows no characteristic should be created.
        /// </summary>
        private void Cancel(object parameter)
        {
            CloseResultDialog(false);
        }

        /// <summary>
        /// The entered text is only logged here; the caller reads InputText after the dialog closes
        /// with a true result.
        /// </summary>
        private void CreateCharacteristic(object parameter)
        {
            Logger.Info("New Characteristic Dialog: CreateCharacteristic with " + InputText);
            CloseResultDialog(true);
        }

        /// <summary>
        /// Internally used localization getter with abbreviated name.
        /// </summary>
        private string mp(string key, string parameter = null)
        {
            return Localization.GetLocalizedStringFromResource("CharacteristicDetails", key, parameter);
        }

        #endregion
    }
}
