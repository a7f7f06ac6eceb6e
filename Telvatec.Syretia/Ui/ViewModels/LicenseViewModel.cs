using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.Logic.LicenseChecker.Contract;
using Telvatec.Syretia.Logic.LicenseChecker.Contract.DataClasses;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Ninject;

namespace Telvatec.Syretia.Ui.ViewModels
{
    /// <summary>
    /// The licence dialog: the status of the licence checker and the details of the licence in use.
    /// </summary>
    public class LicenseViewModel : DialogViewModel
    {
        private ICommand _keyToClipboardCommand;
        private ICommand _closeCommand;

        [Inject]
        public ILicenseChecker LicenseChecker { get; set; }

        [Inject]
        public ILocalization Localizer { get; set; }

        public override string DialogTitle => Localizer.GetLocalizedStringFromResource("UIResources", "License");

        public LicenseStatus Status => LicenseChecker.Status;

        public LicenseDetails License => LicenseChecker.License;

        public string StatusText => GetStatusString(LicenseChecker.Status, LicenseChecker.License, Localizer);

        /// <summary>
        /// Copies the registration key of the licence in use to the clipboard.
        /// </summary>
        public ICommand KeyToClipboardCommand => _keyToClipboardCommand ??= new DirectCommand(_ =>
        {
            if (!string.IsNullOrEmpty(License?.RegistrationKey))
            {
                Clipboard.SetText(License.RegistrationKey);
            }
        });

        public ICommand CloseCommand => _closeCommand ??= new DirectCommand(_ => CloseResultDialog(true));

        public override void Initialize()
        {
            base.Initialize();
            LicenseChecker.StatusChanged += OnStatusChanged;
        }

        protected override void DisposeManaged()
        {
            LicenseChecker.StatusChanged -= OnStatusChanged;
            base.DisposeManaged();
        }

        private void OnStatusChanged(object sender, LicenseStatus status)
        {
            OnPropertyChanged((string)null);
        }

        /// <summary>
        /// The status of the licence as one text: the localized status (resource key
        /// "LicenseStatus" followed by the status name) and, when a licence is known, its customer,
        /// expiration and features.
        /// </summary>
        public static string GetStatusString(LicenseStatus status, LicenseDetails license, ILocalization localization)
        {
            var text = new StringBuilder(localization.GetLocalizedStringFromResource("UIResources", "LicenseStatus" + status));
            if (license != null)
            {
                text.AppendLine();
                text.AppendLine($"{localization.GetLocalizedStringFromResource("UIResources", "LicenseCustomer")}: {license.CustomerCompany}");
                text.AppendLine($"{localization.GetLocalizedStringFromResource("UIResources", "LicenseExpiration")}: {license.Expiration.ToString("d", localization.CurrentCulture)}");
                text.Append($"{localization.GetLocalizedStringFromResource("UIResources", "LicenseFeatures")}: {string.Join(", ", (license.ProductFeatures ?? Enumerable.Empty<ProductFeature>()).Select(f => f.Name))}");
            }

            return text.ToString();
        }
    }
}
