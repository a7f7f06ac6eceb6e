using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using FluentValidation.Results;

namespace Telvatec.Syretia.Ui.ViewModels.BaseClasses
{
    /// <summary>
    /// A view model checked by a FluentValidation validator. Derived classes set
    /// <see cref="ValidationResult"/> in their override of <see cref="ValidateAllProperties"/> and
    /// then call the base, which reports the errors per property to the views and tells the owner
    /// through <see cref="ValidationChanged"/>. An owner collects its sub view models with errors in
    /// <see cref="AggregatedValidationResults"/> by <see cref="ValidateSubItems"/>.
    /// </summary>
    public abstract class ValidationViewModelBase : ViewModel, INotifyDataErrorInfo
    {
        private string _aggregatedErrorMessages;
        private List<string> _propertiesWithErrors = new List<string>();

        /// <summary>
        /// The result of the last validation; null when nothing was validated.
        /// </summary>
        public ValidationResult ValidationResult { get; set; }

        /// <summary>
        /// The sub view models that have errors.
        /// </summary>
        public ObservableCollection<ValidationViewModelBase> AggregatedValidationResults { get; } =
            new ObservableCollection<ValidationViewModelBase>();

        public bool HasErrors => ValidationResult != null && !ValidationResult.IsValid;

        /// <summary>
        /// The error messages as one text, a message a line.
        /// </summary>
        public string AggregatedErrorMessages
        {
            get => _aggregatedErrorMessages;
            set => SetProperty(ref _aggregatedErrorMessages, value);
        }

        /// <summary>
        /// Raised after each validation with the validated view model.
        /// </summary>
        public event Action<ValidationViewModelBase> ValidationChanged;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Sets the field and, when the value changed, validates all properties.
        /// </summary>
        protected bool SetPropertyAndValidateAllProperties<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (!SetProperty(ref field, value, propertyName))
            {
                return false;
            }

            ValidateAllProperties();
            return true;
        }

        /// <summary>
        /// Reports the current <see cref="ValidationResult"/>: the errors of each property that has
        /// or had errors, <see cref="HasErrors"/>, the state of the commands and
        /// <see cref="ValidationChanged"/>.
        /// </summary>
        public virtual void ValidateAllProperties()
        {
            var propertiesWithErrors = ValidationResult?.Errors.Select(e => e.PropertyName).Distinct().ToList() ?? new List<string>();
            var changedProperties = _propertiesWithErrors.Union(propertiesWithErrors).ToList();
            _propertiesWithErrors = propertiesWithErrors;

            foreach (var propertyName in changedProperties)
            {
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            }

            OnPropertyChanged(nameof(HasErrors));
            CommandManager.InvalidateRequerySuggested();
            ValidationChanged?.Invoke(this);
        }

        /// <summary>
        /// The error messages of the property; null or an empty name gives those of the whole view
        /// model.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            return ValidationResult?.Errors
                       .Where(e => (e.PropertyName ?? string.Empty) == (propertyName ?? string.Empty))
                       .Select(e => e.ErrorMessage)
                       .ToList()
                   ?? new List<string>();
        }

        /// <summary>
        /// The distinct error messages, a message a line; with includeSubItems those of the sub view
        /// models with errors follow.
        /// </summary>
        public string GetAggregatedErrorMessages(bool includeSubItems)
        {
            var messages = ValidationResult?.Errors.Select(e => e.ErrorMessage).ToList() ?? new List<string>();
            if (includeSubItems)
            {
                messages.AddRange(AggregatedValidationResults.Select(vm => vm.GetAggregatedErrorMessages(true)));
            }

            return string.Join(Environment.NewLine, messages.Where(m => !string.IsNullOrEmpty(m)).Distinct());
        }

        /// <summary>
        /// Adds the sub view model to <see cref="AggregatedValidationResults"/> when it has errors
        /// and removes it when it has none.
        /// </summary>
        public void ValidateSubItems(ValidationViewModelBase subItem)
        {
            if (subItem.HasErrors)
            {
                if (!AggregatedValidationResults.Contains(subItem))
                {
                    AggregatedValidationResults.Add(subItem);
                }
            }
            else
            {
                AggregatedValidationResults.Remove(subItem);
            }
        }
    }
}
