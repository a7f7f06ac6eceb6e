/*
 * A dialog view model for editing the title and description of the active project. Initialize
 * copies both values into the backing fields, subscribes to culture changes and sets the localized
 * dialog title. Validation is written by hand: a null or empty title produces one failure, and
 * that failure disables the apply command. Apply writes the fields back onto the active project
 * and saves it, then raises the closed event with true; cancel raises it with false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using FluentValidation.Results;
using Ninject;

namespace Telvatec.Syretia.Ui.ViewModels.ProjectExplorerViewModels
{
    public class EditProjectExplorerViewModel : ValidationViewModelBase, IResultDialog
    {
        public override void Initialize()
        {
            base.Initialize();
            var activeProject = ProjectLogic.GetActive();
            // The backing fields are assigned directly, so loading raises no change notification
            // and runs no validation. With no active project, both fields become empty strings.
            _title = activeProject?.Title ?? string.Empty;
            _description = activeProject?.Description ?? string.Empty;

            // Each culture change re-reads the localized dialog title, so an open dialog follows
            // the new language.
            Localization.SubscribeCultureChangedEvent(OnCultureChanged);

            UpdateLocalizedProperties();
        }

        public event EventHandler<ResultDialogClosedEventArgs> ResultDialogClosedEvent;

        private void OnCultureChanged(object sender, CultureChangedEventArgs e)
        {
            UpdateLocalizedProperties();
        }

        [Inject] public ILocalization Localization { get; set; }
        [Inject] public ILogging Logger { get; set; }
        [Inject] public IProjectLogic ProjectLogic { get; set; }

        private string _dialogTitle;

        public string DialogTitle
        {
            get { return _dialogTitle; }
            // The setter is private and notifies bindings only through SetProperty.
            private set { this.SetProperty(ref _dialogTitle, value); }
        }

        public Point TopLeft { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        private string _title;

        public string Title
        {
            get { return _title; }
            // Every edit re-runs ValidateAllProperties, which refreshes the state of the apply
            // command.
            set { SetPropertyAndValidateAllProperties(ref _title, value);}
        }


        private string _description;

        public string Description
        {
            get { return _description; }
            set { SetPropertyAndValidateAllProperties(ref _description, value); }
        }

        private ICommand _cancelCommand;
        public ICommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new DirectCommand(Cancel)); }
        }

        private ICommand _applyCommand;
        public ICommand ApplyCommand
        {
            // The command is created lazily and cached, and it runs only while HasErrors is false.
            get { return _applyCommand ?? (_applyCommand = new DirectCommand(Update, _ => !HasErrors)); }
        }

        private void UpdateLocalizedProperties()
        {
            DialogTitle = Localization.GetLocalizedStringFromResource("UIResources", "EditProjectDialogTitle");
        }

        private bool TitleIsInvalid()
        {
            Logger.Trace();
            // Only null or "" counts as invalid here, so a title of "  " passes.
            return string.IsNullOrEmpty(Title);
        }

        public override void ValidateAllProperties()
        {
            Logger.Trace();
            var failures = new List<ValidationFailure>();

            if (TitleIsInvalid())
            {
                // The failure is keyed to "Title" so that the error attaches to that field.
                var failure = new ValidationFailure("Title", Localization.GetLocalizedStringFromResource("UIResources", "NewInspectionPlanTitleInvalid"));
                failures.Add(failure);
            }
            
            // An empty failure list produces a result with no errors.
            ValidationResult = new ValidationResult(failures);
            base.ValidateAllProperties();
        }

        private void Cancel(object parameter)
        {
            Logger.Trace();
            var resultDialogClosedEventArgs = new ResultDialogClosedEventArgs(false);
            ResultDialogClosedEvent?.Invoke(this, resultDialogClosedEventArgs);
        }

        private void Update(object parameter)
        {
            Logger.Trace();

            // The ActiveProject object is changed in place and then handed to Update.
            var project = ProjectLogic.ActiveProject;
            project.Title = Title;
            project.Description = Description;
            ProjectLogic.Update(project);

            var resultDialogClosedEventArgs = new ResultDialogClosedEventArgs(true);
            ResultDialogClosedEvent?.Invoke(this, resultDialogClosedEventArgs);
        }
    }
}
