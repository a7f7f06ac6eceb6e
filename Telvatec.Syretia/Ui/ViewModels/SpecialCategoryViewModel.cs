/*
 * Wraps a special category for editing. Initialize loads its priority, stamp template id, mapped
 * ids and localized name and description into bindable properties, and Apply writes them back.
 * Initialize must run before validation, because it creates the validator. It also subscribes to
 * culture changes, which DisposeManaged unsubscribes. Equality and hashing follow the wrapped
 * category.
 */
using System;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Telvatec.Syretia.Ui.ViewModels.Validators;
using FluentValidation.Results;
using Ninject;

namespace Telvatec.Syretia.Ui.ViewModels
{
	public class SpecialCategoryViewModel : ValidationViewModelBase, IEquatable<SpecialCategoryViewModel>
	{
		#region Fields

		private SpecialCategoryValidator _specialCategoryValidator;
		private LocalizedSpecialCategory _localizedSpecialCategory;
		private string _name;
		private string _description;
		private int _priority;
		private string _mappedIcpIds;
		private Guid _lastlyAssignedStampTemplateId;

		#endregion

		#region Constructors

		public SpecialCategoryViewModel(SpecialCategory specialCategory)
		{
			SpecialCategory = specialCategory.ShallowCopy();
		}

		#endregion

		public override void Initialize()
		{
			base.Initialize();

			// ValidateAllProperties uses this validator, so it must exist before any validation
			// and before UpdateLocalizedProperties assigns Name through a validating setter.
			_specialCategoryValidator = new SpecialCategoryValidator();
			Localizer.SubscribeCultureChangedEvent(OnCultureChanged);

			Priority = SpecialCategory.Priority;
			LastlyAssignedStampTemplateId = SpecialCategory.StampTemplateId;
			MappedIcpIds = SpecialCategory.MappedIcpIds;

			UpdateLocalizedProperties();
		}

		protected override void DisposeManaged()
		{
			base.DisposeManaged();

			Localizer.UnsubscribeCultureChangedEvent(OnCultureChanged);
		}

		/// <summary>
		/// Reloads Name and Description on a culture switch, replacing edits that Apply has not yet
		/// written back.
		/// </summary>
		private void OnCultureChanged(object sender, EventArgs e)
		{
			UpdateLocalizedProperties();
		}

		public override void ValidateAllProperties()
		{
			ValidationResult = _specialCategoryValidator.Validate(this);
			base.ValidateAllProperties();
		}

		#region Injected Dependency Elements

		[Inject]
		public ILocalization Localizer { get; set; }

		#endregion

		public SpecialCategory SpecialCategory { get; }

		public Guid LastlyAssignedStampTemplateId
		{
			get => _lastlyAssignedStampTemplateId;
			set => SetProperty(ref _lastlyAssignedStampTemplateId, value);
		}

		internal bool HasStampTemplateChanged { get; private set; }

		public LocalizedSpecialCategory LocalizedSpecialCategory
		{
			get => _localizedSpecialCategory;
			set => SetProperty(ref _localizedSpecialCategory, value);
		}

		public string Name
		{
			get => _name;
			set => SetPropertyAndValidateAllProperties(ref _name, value);
		}

		public string Description
		{
			get => _description;
			set => SetProperty(ref _description, value);
		}

		public int Priority
		{
			get => _priority;
			set => SetProperty(ref _priority, value);
		}

		public string MappedIcpIds
		{
			get => _mappedIcpIds;
			set => SetProperty(ref _mappedIcpIds, value);
		}

		private void UpdateLocalizedProperties()
		{
			if (SpecialCategory != null)
			{
				LocalizedSpecialCategory = SpecialCategory.GetLocalizedProperties();
			}
			else
			{
				// With no category, a placeholder is shown whose name is the localized
				// "NoCategory" resource string.
				LocalizedSpecialCategory = new LocalizedSpecialCategory
				{
					Name = Localizer.GetLocalizedStringFromResource("UIResources", "NoCategory")
				};
			}

			Name = LocalizedSpecialCategory.Name;
			Description = LocalizedSpecialCategory.Description;
		}

		public void Apply()
		{
			// Name and Description go into the localized object, not directly into
			// SpecialCategory.
			LocalizedSpecialCategory.Name = Name;
			LocalizedSpecialCategory.Description = Description;
			SpecialCategory.Priority = Priority;

			// This comparison must run before the overwrite on the next line, or it would always
			// yield false. For example, stored id A and chosen id B gives true, while chosen id A
			// gives false.
			HasStampTemplateChanged = SpecialCategory.StampTemplateId != LastlyAssignedStampTemplateId;
			SpecialCategory.StampTemplateId = LastlyAssignedStampTemplateId;

			SpecialCategory.MappedIcpIds = MappedIcpIds;
		}

		public override string ToString()
		{
			// Reads the field, so before Initialize it falls back to the base text.
			return _localizedSpecialCategory != null ? _localizedSpecialCategory.Name : base.ToString();
		}

		public bool Equals(SpecialCategoryViewModel other)
		{
			if (ReferenceEquals(null, other)) return false;
			if (ReferenceEquals(this, other)) return true;
			return Equals(SpecialCategory, other.SpecialCategory);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			// Requires an exact type match, so a subclass instance never equals this one.
			if (obj.GetType() != this.GetType()) return false;
			return Equals((SpecialCategoryViewModel) obj);
		}

		public override int GetHashCode()
		{
			// Hashes the same category that Equals compares, keeping the two consistent, and gives
			// 0 when there is none.
			return SpecialCategory?.GetHashCode() ?? 0;
		}
	}
}
