/*
 * Backs a dialog that collects a title and description and creates a new project through the
 * project logic. Localized texts are loaded once in the constructor and again on every culture
 * change, and that load also fills Title with a localized default. Setting Title or Description
 * revalidates everything, and ValidateAllProperties records a failure only when Title is null or
 * empty. CreateCommand can execute only while HasErrors is false. Cancel raises
 * ResultDialogClosedEvent with false, and a create that does not throw raises it with true.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Ninject;

namespace Telvatec.Syretia.Ui.ViewModels
{
    public class NewProjectViewModel : ValidationViewModelBase, IResultDialog
    {
        // mandatory for usage with dialog service
        public event EventHandler<ResultDialogClosedEventArgs> ResultDialogClosedEvent;

        private string _msgTitleInvalid;
        private string _dialogTitle;
        private readonly IDialogService _dialogService;
        private readonly ILocalization _localization;
        private readonly ILogging _logger;
        private readonly IProjectLogic _projectLogic;
        private string _title;
        private string _description;
        private ICommand _cancelCommand;
        private ICommand _createCommand;

        public NewProjectViewModel(ILogging logger, ILocalization localization, IDialogService dialogService, IProjectLogic projectLogic)
        {
            _logger = logger;
            _localization = localization;
            // Each culture change reruns UpdateLocalizedProperties, which also overwrites any
            // title the user has typed with the localized default.
            _localization.SubscribeCultureChangedEvent(OnCultureChanged);
            _projectLogic = projectLogic;
            _dialogService = dialogService;
            // Runs only after every service field is assigned, because it logs through _logger and
            // reads _localization.
            UpdateLocalizedProperties();
        }

        private void OnCultureChanged(object sender, CultureChangedEventArgs e)
        {
            UpdateLocalizedProperties();
        }

        public string DialogTitle
        {
            get
            {
                return _dialogTitle;
            }
            set
            {
                SetProperty(ref _dialogTitle, value);
            }
        }

        // the following three properties are mandatory for usage with dialog service
        public Point TopLeft { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        /// <summary>
        /// Gets or sets the title of the project.
        /// </summary>
        /// <value>The title of the project.</value>
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                SetPropertyAndValidateAllProperties(ref _title, value);
            }
        }

        /// <summary>
        /// Gets or sets the description of the project.
        /// </summary>
        /// <value>The description of the project.</value>
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                SetPropertyAndValidateAllProperties(ref _description, value);
            }
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new DirectCommand(Cancel)); }
        }

        public ICommand CreateCommand
        {
            // Built once on first access; the can-execute check reads HasErrors on each query, so
            // a failed Title validation keeps Create disabled.
            get { return _createCommand ?? (_createCommand = new DirectCommand(CreateProject, _ => !HasErrors)); }
        }

        private void UpdateLocalizedProperties()
        {
            _logger.Trace("UpdateLocalizedProperties");
            // Without a localization service the texts stay null, and no default title or error
            // message is loaded.
            if (_localization == null)
            {
                return;
            }

            DialogTitle = _localization.GetLocalizedStringFromResource("UIResources", "NewProjectDialogTitle");
            // Going through the Title setter triggers validation, so the dialog starts valid
            // whenever this resource text is non-empty.
            Title = _localization.GetLocalizedStringFromResource("UIResources", "NewProjectDialogTitleText");
            _msgTitleInvalid = _localization.GetLocalizedStringFromResource("UIResources", "NewInspectionPlanTitleInvalid");
        }

        private bool TitleIsInvalid()
        {
            _logger.Trace("TitleIsInvalid");
            return string.IsNullOrEmpty(Title);
        }

        public override void ValidateAllProperties()
        {
            _logger.Trace("ValidateAllProperties");

            // The list is rebuilt on every call, so ValidationResult reflects only the current
            // Title; Description has no rule and never adds a failure.
            var failures = new System.Collections.Generic.List<FluentValidation.Results.ValidationFailure>();
            if (TitleIsInvalid())
            {
                var failure = new FluentValidation.Results.ValidationFailure("Title", _msgTitleInvalid);
                failures.Add(failure);
            }

            ValidationResult = new FluentValidation.Results.ValidationResult(failures);

            // The base implementation runs only after ValidationResult holds this run's failures.
            base.ValidateAllProperties();
        }

        private void Cancel(object parameter)
        {
            _logger.Trace("Cancel");
            var args = new ResultDialogClosedEventArgs(false);
            ResultDialogClosedEvent?.Invoke(this, args);
        }

        private void CreateProject(object parameter)
        {
            _logger.Trace("CreateProject");
            try
            {
                // The title is checked again here, so an empty title shows a message box instead
                // of reaching project creation, even if the command is executed without its
                // can-execute check.
                if (TitleIsInvalid())
                {
                    ShowErrorMessage(_msgTitleInvalid);
                    return;
                }

                var projectDescriptor = new ProjectDescriptor
                {
                    Title = Title,
                    Description = Description
                };

                _projectLogic.Create(projectDescriptor, true);
                var args = new ResultDialogClosedEventArgs(true);
                // The dialog is told to close with success only after Create returns without
                // throwing.
                ResultDialogClosedEvent?.Invoke(this, args);
            }
            catch (Exception ex)
            {
                // On any failure the exception dialog is shown, the close event is not raised, and
                // the dialog stays open.
                _dialogService.ShowExceptionDialog(ex);
            }
        }

        private void ShowErrorMessage(string msg)
        {
            _logger.Trace("ShowErrorMessage");
            // A null or blank message, for example one whose localized text was never loaded,
            // shows no dialog at all.
            if (string.IsNullOrWhiteSpace(msg))
            {
                return;
            }

            var msgBoxSettings = new MessageBoxSettings
            {
                Message = msg,
                DialogTitle = "Error"
            };

            _dialogService.ShowInfoDialog(msgBoxSettings);
        }
    }
}
