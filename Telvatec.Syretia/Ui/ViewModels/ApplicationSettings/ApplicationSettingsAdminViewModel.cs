/*
 * Backs an admin settings page that edits the inspection plan version attributes and the
 * annotations flag, and offers commands to export settings files and reset settings. On load, the
 * stored attributes are sorted by descending priority, then key, and each is wrapped in a view
 * model. Commands add, delete and reorder these view models. After each edit, the editable
 * attributes get fresh priorities -1, -2, … in list order. Any collection or attribute change
 * reruns validation and notifies the editable-attribute view. Nothing reaches the stored settings
 * until SaveSettings copies the list and flag back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using Ninject;

using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.LicenseChecker.Contract;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Telvatec.Syretia.Ui.ViewModels.Interfaces;
using Telvatec.Syretia.Ui.ViewModels.Validators;


namespace Telvatec.Syretia.Ui.ViewModels.ApplicationSettings
{
	public class ApplicationSettingsAdminViewModel : ValidationViewModelBase, IAmSettingPage
	{
		#region Injections

		[Inject]
		public ISettingsManager SettingsManager { get; set; }

		[Inject]
		public ILocalization Localization { get; set; }

		[Inject]
		public IViewModelFactory ViewModelFactory { get; set; }

		[Inject]
		public IDialogService DialogService { get; set; }

		[Inject]
		public IUiAccessLogic UiAccessLogic { get; set; }

		[Inject]
		public ILicenseChecker LicenseChecker { get; set; }

		#endregion

		private ApplicationSettingsAdminValidator Validator { get; set; }

		public override void Initialize()
		{
			base.Initialize();

			Validator = new ApplicationSettingsAdminValidator(Localization);

			// ToList fixes the sorted order before any view model is created, so the add loop
			// below sees a stable sequence.
			var attributes = (from a in SettingsManager.Settings.InspectionPlanVersionAttributes.Value orderby a.Priority descending, a.Key select a)
							.ToList();

			// The handler is attached before the loaded items are added, so each loaded attribute
			// gets its PropertyChanged subscription and validation runs on every Add.
			TestPlanVersionAttributes.CollectionChanged += (_, args) =>
			{
				if (args.NewItems != null)
				{
					foreach (InspectionPlanVersionAttributeViewModel a in args.NewItems.Cast<InspectionPlanVersionAttributeViewModel>())
					{
						a.PropertyChanged += AttributeOnPropertyChanged;
					}
				}

				if (args.OldItems != null)
				{
					foreach (InspectionPlanVersionAttributeViewModel a in args.OldItems.Cast<InspectionPlanVersionAttributeViewModel>())
					{
						a.PropertyChanged -= AttributeOnPropertyChanged;
					}
				}

				ValidateAllProperties();
				OnPropertyChanged(nameof(AdditionalInspectionPlanVersionAttributes));
			};

			// Edits act on the object returned by Clone. They reach the stored settings only when
			// SaveSettings replaces the whole list.
			foreach (InspectionPlanVersionAttributeViewModel vm in attributes.Select(a => ViewModelFactory.CreateInspectionPlanVersionAttributeViewModel(a.Clone())))
			{
				TestPlanVersionAttributes.Add(vm);
			}

			AnnotationsEnabled = SettingsManager.Settings.AnnotationsEnabled.Value;

			AddAttributeCommand = new DirectCommand(AddAttribute, null);
			DeleteAttributeCommand = new DirectCommand(DeleteAttribute, CanDeleteAttribute);
			AttributeUpCommand = new DirectCommand(AttributeUp, CanMoveAttributeUp);
			AttributeDownCommand = new DirectCommand(AttributeDown, CanMoveAttributeDown);
			SaveSettingsTemplateFileCommand = new DirectCommand(SaveSettingsTemplateFile, null);
			SaveCurrentSettingsFileCommand = new DirectCommand(SaveCurrentSettingsFile, null);
			ResetSettingsCommand = new DirectCommand(ResetSettings, null);

			SaveUIAccessTemplateFileCommand = new DirectCommand(SaveUIAccessTemplateFile, null);
		}

		private void AttributeOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			ValidateAllProperties();
			OnPropertyChanged(nameof(AdditionalInspectionPlanVersionAttributes));
		}

		public override void ValidateAllProperties()
		{
			// The validation result is stored before the aggregated messages are built, because
			// those messages are computed from it.
			ValidationResult = Validator.Validate(this);
			AggregatedErrorMessages = GetAggregatedErrorMessages(true);

			base.ValidateAllProperties();
		}

		/// <summary>
		/// This is re-evaluated on every enumeration, so it always reflects the current CanEditKey
		/// values and list order.
		/// </summary>
		public IEnumerable<InspectionPlanVersionAttributeViewModel> AdditionalInspectionPlanVersionAttributes => TestPlanVersionAttributes.Where(a => a.CanEditKey);

		public ObservableCollection<InspectionPlanVersionAttributeViewModel> TestPlanVersionAttributes { get; set; } = new ObservableCollection<InspectionPlanVersionAttributeViewModel>();

		public ICommand AddAttributeCommand { get; set; }

		public ICommand DeleteAttributeCommand { get; set; }

		public ICommand AttributeUpCommand { get; set; }

		public ICommand AttributeDownCommand { get; set; }

		private void AddAttribute(object obj)
		{
			int counter = 0;
			// Picks the lowest unused "AttributeN" key with a case-sensitive comparison. For
			// example, with Attribute0 and Attribute2 present, 0 is taken and 1 is free, so the
			// new key is Attribute1.
			while (TestPlanVersionAttributes.FirstOrDefault(vm => string.Equals(vm.Attribute.Key, $"Attribute{counter}")) != null)
			{
				counter++;
			}

			var newItem = new InspectionPlanVersionAttribute();
			newItem.Key = $"Attribute{counter}";

			TestPlanVersionAttributes.Add(ViewModelFactory.CreateInspectionPlanVersionAttributeViewModel(newItem));
			// The new item is appended last, so renumbering gives it the lowest priority.
			RecalcAdditionalAttributesPriorities();
		}

		private bool CanDeleteAttribute(object obj)
		{
			//Cannot remove standard attributes
			switch (obj)
			{
				case InspectionPlanVersionAttributeViewModel vm:
					var vmIndex = TestPlanVersionAttributes.IndexOf(vm);
					// The first N positions, where N is the number of attributes whose key can't
					// be edited, count as the fixed block. With 3 such attributes, index 3 and
					// later can be deleted. An item not in the list has IndexOf -1 and is refused.
					var minIndex = TestPlanVersionAttributes.Count(t => !t.CanEditKey);
					return vmIndex >= minIndex;
			}

			return false;
		}

		private void DeleteAttribute(object obj)
		{
			// The CanEditKey check repeats the guard in case the command runs without
			// CanDeleteAttribute being consulted.
			if (obj is InspectionPlanVersionAttributeViewModel vm && vm.CanEditKey)
				TestPlanVersionAttributes.Remove(vm);
			// Renumbering runs even when nothing was removed, which is harmless since it only
			// reassigns the same sequence.
			RecalcAdditionalAttributesPriorities();
		}

		private bool CanMoveAttributeUp(object obj)
		{
			switch (obj)
			{
				case InspectionPlanVersionAttributeViewModel vm:
					var vmIndex = TestPlanVersionAttributes.IndexOf(vm);
					var minIndex = TestPlanVersionAttributes.Count(t => !t.CanEditKey);
					// The strict comparison keeps the first editable item from moving up into the
					// fixed block.
					return vmIndex > minIndex;
			}

			return false;
		}

		private bool CanMoveAttributeDown(object obj)
		{
			switch (obj)
			{
				case InspectionPlanVersionAttributeViewModel vm:
					var vmIndex = TestPlanVersionAttributes.IndexOf(vm);
					var count = TestPlanVersionAttributes.Count;
					var minIndex = TestPlanVersionAttributes.Count(t => !t.CanEditKey);
					// The last item can't move down, and fixed-block items can't move at all.
					return vmIndex < count - 1 && vmIndex >= minIndex;
			}

			return false;
		}

		private void AttributeUp(object obj)
		{
			if (CanMoveAttributeUp(obj))
			{
				// IndexOf is taken again here because the list may have changed since the
				// CanExecute check.
				var i = TestPlanVersionAttributes.IndexOf(obj as InspectionPlanVersionAttributeViewModel);
				TestPlanVersionAttributes.Move(i, i - 1);
				RecalcAdditionalAttributesPriorities();
			}
		}

		private void AttributeDown(object obj)
		{
			if (CanMoveAttributeDown(obj))
			{
				var i = TestPlanVersionAttributes.IndexOf(obj as InspectionPlanVersionAttributeViewModel);
				TestPlanVersionAttributes.Move(i, i + 1);
				RecalcAdditionalAttributesPriorities();
			}
		}

		private void RecalcAdditionalAttributesPriorities()
		{
			//Recalc "own" priorities
			var priority = -1;
			foreach (var attr in AdditionalInspectionPlanVersionAttributes)
			{
				attr.Attribute.Priority = priority--;
			}
		}

		public ICommand SaveSettingsTemplateFileCommand { get; set;  }

		public ICommand SaveCurrentSettingsFileCommand { get; set; }

		public ICommand ResetSettingsCommand { get; set; }

		public ICommand SaveUIAccessTemplateFileCommand { get; set;  }

		private void SaveUIAccessTemplateFile(object obj)
		{
            try
            {
                var settings = new SaveFileDialogSettings
                {
                    FileName = $"UiAccess.json",
				InitialDirectory = Path.Combine(SettingsManager.GetConfigDir(), "JsonData"),
				CheckPathExists = true,
                    DefaultExt = "json",
                    Filter = new[] { "json" }
                };
                var res = DialogService.ShowSaveFileDialog(settings, false);
                // ShowSaveFileDialog returns a nullable bool, and a null or false result means the
                // user cancelled, so nothing is written.
                if (res.HasValue && res.Value)
				{
					// settings.FileName is read after the dialog, which writes the chosen path
					// back into the settings object.
					UiAccessLogic.SaveUiAccessTemplate(settings.FileName);
                }
			}
			catch (Exception e)
			{
				DialogService.ShowExceptionDialog(e);
			}
		}

		private void SaveSettingsTemplateFile(object obj)
		{
            try
            {
                var settings = new SaveFileDialogSettings
                {
						FileName = $"Settings.json",
                    CheckPathExists = true,
                    DefaultExt = "json",
                    Filter = new[] { "json" }
                };
                var res = DialogService.ShowSaveFileDialog(settings, false);
                if (res.HasValue && res.Value)
				{
					// The default settings are written with culture, project templates path and
					// recent annotation image path cleared, so the template carries no values for
					// those.
					var configFile = Telvatec.Syretia.CrossCutting.Settings.SettingsManager.DefaultSettings;

					configFile.Culture = null;
					configFile.ProjectTemplatesPath = null;
					configFile.RecentAnnotationImagePath = null;

					Telvatec.Syretia.CrossCutting.Settings.SettingsManager.WriteSettings(configFile, settings.FileName);
                }
            }
            catch (Exception e)
            {
				DialogService.ShowExceptionDialog(e);
			}
		}

		public event Action<object> DiscardCloseSettings;
		public event Action<object> SaveCloseSettings;

		private void ResetSettings(object obj)
		{
			//Bool value: delete data base
			if (!(obj is bool deleteDataBase)) return;

			var result = DialogService.ShowConfirmation(
					Localization.GetLocalizedStringFromResource("SettingsMenu", "sttgAdminResetConfirmation"),
					Localization.GetLocalizedStringFromResource("UIResources", "Warning"));

			// A null Confirmed is treated the same as a refusal.
			if (!(result.Confirmed ?? false)) return;

			SettingsManager.ResetSettings(deleteDataBase);
			

			//Save also if database is deleted
			if (deleteDataBase)
			{
				// Listeners are told to discard and close the page before Save runs, so page edits
				// are dropped rather than applied over the reset values.
				DiscardCloseSettings?.Invoke(this);
				
				SettingsManager.Save();
				
			}
		}

		private void SaveCurrentSettingsFile(object obj)
		{
            try
            {
                var settings = new SaveFileDialogSettings
                {
						FileName = $"Settings.json",
                    CheckPathExists = true,
                    DefaultExt = "json",
                    Filter = new[] { "json" }
                };
                var res = DialogService.ShowSaveFileDialog(settings, false);
                if (res.HasValue && res.Value)
				{
					// Listeners are invoked before the file is written, so whatever they do to the
					// settings happens first.
					SaveCloseSettings?.Invoke(this);
					Telvatec.Syretia.CrossCutting.Settings.SettingsManager.WriteSettings(SettingsManager.Settings, settings.FileName);
                }
            }
            catch (Exception e)
            {
				DialogService.ShowExceptionDialog(e);
			}
		}

		private bool _annotationsEnabled;

		public bool AnnotationsEnabled
		{
			get => _annotationsEnabled;
			// SetProperty stores the value and handles the change notification for bindings.
			set => SetProperty(ref _annotationsEnabled, value);
		}

		public void SaveSettings()
		{
			// The stored list takes the on-screen order and drops deleted attributes. Priorities
			// come from the last renumbering.
			SettingsManager.Settings.InspectionPlanVersionAttributes.Value = TestPlanVersionAttributes.Select(vm => vm.Attribute).ToList();
			SettingsManager.Settings.AnnotationsEnabled.Value = AnnotationsEnabled;
		}
	}
}
