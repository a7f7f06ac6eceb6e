/*
 * Backs a dialog where the user enters text for a new characteristic and can pick from three lists
 * of symbols, each with a localized tooltip. Initialize fills the lists once the injected services
 * are set. The dialog position and the additional-symbols toggle are read from and written to the
 * settings manager rather than held here. Create and Cancel both close the dialog through
 * CloseResultDialog, with true or false, and Create also logs the entered text.
 */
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
    public class NewCharacteristicViewModel : DialogViewModel
    {
        #region ---------- Properties ----------
        /// <summary>
        /// Both commands are created on first access and cached here, so every read of
        /// CancelCommand or CreateCommand returns the same instance.
        /// </summary>
        private ICommand _cancelCommand;
        private ICommand _createCommand;
        #endregion

        #region ---------- ViewModel interface ----------
        /// <summary>
        /// Symbol lists are built here rather than in the constructor because the tooltips call
        /// Localize, which needs the injected Localization; property injection has not run yet
        /// during construction.
        /// </summary>
        public override void Initialize()
        {
            // Each Sign pairs a symbol character with a tooltip looked up under the given key in
            // the CharacteristicDetails resource.
            BasicSymbols = new List<Sign>
            {
                new Sign() { Symbol = "⌀", ToolTip = Localize("DiameterAlsoD") },
                new Sign() { Symbol = "□", ToolTip = Localize("Square") },
                new Sign() { Symbol = "⌳", ToolTip = Localize("Inclination") },
                new Sign() { Symbol = "⌲", ToolTip = Localize("Cone") },
                new Sign() { Symbol = "°", ToolTip = Localize("DegreeSign") },
                new Sign() { Symbol = "'", ToolTip = Localize("MinuteSign") },
                new Sign() { Symbol = "\"", ToolTip = Localize("SecondSign") },
                new Sign() { Symbol = "±", ToolTip = Localize("PlusMinusSign") },
            };
            GdtSymbols = new List<Sign>
            {
                new Sign() { Symbol = "⏤", ToolTip = Localize("Straightness") },
                new Sign() { Symbol = "⏥", ToolTip = Localize("Flatness") },
                new Sign() { Symbol = "○", ToolTip = Localize("Circularity") },
                new Sign() { Symbol = "⌭", ToolTip = Localize("Cylindricity") },
                new Sign() { Symbol = "⌒", ToolTip = Localize("ProfileOfLine") },
                new Sign() { Symbol = "⌓", ToolTip = Localize("ProfileOfSurface") },
                new Sign() { Symbol = "⫽", ToolTip = Localize("Parallelism") },
                new Sign() { Symbol = "⟂", ToolTip = Localize("Perpendicity") },
                new Sign() { Symbol = "⦟", ToolTip = Localize("Angularity") },
                new Sign() { Symbol = "⌖", ToolTip = Localize("Position") },
                new Sign() { Symbol = "⌯", ToolTip = Localize("Symmetry") },
                new Sign() { Symbol = "⭗", ToolTip = Localize("Coaxility") },
                new Sign() { Symbol = "↗", ToolTip = Localize("RunOut") },
                new Sign() { Symbol = "⌰", ToolTip = Localize("TotalRunOut") },
            };
            // The circled-letter entries share the InCircle key and pass the letter as the
            // parameter. For example, Localize("InCircle", "A") calls
            // GetLocalizedStringFromResource("CharacteristicDetails", "InCircle", "A").
            AdditionalSymbols = new List<Sign>
            {
                new Sign() { Symbol = "Ⓐ", ToolTip = Localize("InCircle", "A") },
                new Sign() { Symbol = "Ⓒ", ToolTip = Localize("InCircle", "C") },
                new Sign() { Symbol = "Ⓔ", ToolTip = Localize("InCircle", "E") },
                new Sign() { Symbol = "Ⓕ", ToolTip = Localize("InCircle", "F") },
                new Sign() { Symbol = "Ⓘ", ToolTip = Localize("InCircle", "I") },
                new Sign() { Symbol = "Ⓛ", ToolTip = Localize("InCircle", "L") },
                new Sign() { Symbol = "Ⓜ", ToolTip = Localize("InCircle", "M") },
                new Sign() { Symbol = "Ⓟ", ToolTip = Localize("InCircle", "P") },
                new Sign() { Symbol = "Ⓡ", ToolTip = Localize("InCircle", "R") },
                new Sign() { Symbol = "Ⓢ", ToolTip = Localize("InCircle", "S") },
                new Sign() { Symbol = "Ⓣ", ToolTip = Localize("InCircle", "T") },
                new Sign() { Symbol = "Ⓤ", ToolTip = Localize("InCircle", "U") },
                new Sign() { Symbol = "↔", ToolTip = Localize("SignBetween") },
                new Sign() { Symbol = "↧", ToolTip = Localize("SignDepth") },
            };

        }
        #endregion

        #region ---------- Panel Interface ----------

        /// <summary>
        /// These are set by Ninject property injection, so they are null during construction.
        /// DialogTitle, TopLeft, ShowAdditionalSymbols and Localize all depend on them.
        /// </summary>
        [Inject]
        public ILocalization Localization { get; set; }
        [Inject]
        public ILogging Logger { get; set; }
        [Inject]
        public ISettingsManager SettingsManager { get; set; }

        /// <summary>
        /// The three symbol lists stay null until Initialize has run.
        /// </summary>
        public ICollection<Sign> BasicSymbols { get; set; }
        public ICollection<Sign> GdtSymbols { get; set; }
        public ICollection<Sign> AdditionalSymbols { get; set; }

        /// <summary>
        /// The title is looked up in UIResources on every read and is not cached.
        /// </summary>
        public override string DialogTitle => Localization.GetLocalizedStringFromResource("UIResources", "CreateCharacteristicDialogTitle");

        /// <summary>
        /// The position is not stored in this class; every get and set goes straight to
        /// SettingsManager.NewCharDlgPosition, and no change notification is raised here.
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
        /// The text starts as an empty string rather than null.
        /// </summary>
        string _inputText = "";

        public bool ShowAdditionalSymbols
        {
            get => SettingsManager.Settings.NewCharDlgShowAdditionalSymbols;
            set
            {
                // The getter returns the setting object itself, which must convert to bool. The
                // setter compares against its Value, so PropertyChanged is raised only when the
                // stored flag actually changes.
                if (SettingsManager.Settings.NewCharDlgShowAdditionalSymbols.Value == value) return;
                SettingsManager.Settings.NewCharDlgShowAdditionalSymbols.Value = value;
                OnPropertyChanged();
            }
        }

        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DirectCommand(Cancel));
        public ICommand CreateCommand => _createCommand ?? (_createCommand = new DirectCommand(CreateCharacteristic));

        #endregion

        #region ---------- Private Methods ----------

        /// <summary>
        /// The command parameter is ignored, and the dialog closes with a false result.
        /// </summary>
        private void Cancel(object parameter)
        {
            CloseResultDialog(false);
        }

        private void CreateCharacteristic(object parameter)
        {
            // The text is logged exactly as entered, before the dialog closes with a true result.
            Logger.Info("New Characteristic Dialog: CreateCharacteristic with " + InputText);
            CloseResultDialog(true);
        }

        /// <summary>
        /// Internally used localization getter.
        /// </summary>
        private string Localize(string key, string parameter = null)
        {
            // When parameter is left null, the key is looked up without a value to insert; the
            // InCircle entries are the only callers here that pass one.
            return Localization.GetLocalizedStringFromResource("CharacteristicDetails", key, parameter);
        }

        #endregion
    }
}
