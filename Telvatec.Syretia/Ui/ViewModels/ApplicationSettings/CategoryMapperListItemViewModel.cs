/*
 * Wraps one ICP id mapping item for editing. The properties read and write the wrapped item
 * directly, so edits land in the object the settings page saves. Changing the ICP id revalidates
 * the row, and its ValidationChanged lets the owner update its own validation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Telvatec.Syretia.Ui.ViewModels.Validators;

namespace Telvatec.Syretia.Ui.ViewModels.ApplicationSettings
{
    /// <summary>
    /// One row of the ICP id mapping: the ICP id, the special category it is imported as and the
    /// tags it gets. Rows of the built-in ids are not editable.
    /// </summary>
    public class CategoryMapperListItemViewModel : ValidationViewModelBase
    {
        private readonly CategoryMapperListItemValidator _validator;

        public CategoryMapperListItemViewModel(CharacteristicIdMapperItem item, bool isEnabled, ILocalization localization)
        {
            Item = item;
            IsEnabled = isEnabled;
            _validator = new CategoryMapperListItemValidator(localization);
        }

        public CharacteristicIdMapperItem Item { get; }

        public bool IsEnabled { get; }

        public int IcpId
        {
            get => Item.IcpId;
            set
            {
                if (Item.IcpId == value)
                {
                    return;
                }

                Item.IcpId = value;
                OnPropertyChanged();
                // Revalidation raises ValidationChanged, through which the owning page refreshes
                // its errors.
                ValidateAllProperties();
            }
        }

        public SpecialCategory SpecialCategory
        {
            get => Item.SpecialCategory;
            set
            {
                // Unlike IcpId, this setter neither compares the value nor validates, so every set
                // notifies.
                Item.SpecialCategory = value;
                OnPropertyChanged();
            }
        }

        public ICollection<Guid> AssignedTagGuids => Item.AssignedTagGuids;

        /// <summary>
        /// Assigns the tag to the ICP id or takes it away.
        /// </summary>
        public void SetTagAssigned(CharacteristicTag tag, bool assigned)
        {
            // The Contains check keeps a tag from being assigned twice. Removing a tag that is
            // absent changes nothing, but the AssignedTagGuids notification is raised in every
            // case.
            if (assigned && !Item.AssignedTagGuids.Contains(tag.Id))
            {
                Item.AssignedTagGuids.Add(tag.Id);
            }
            else if (!assigned)
            {
                Item.AssignedTagGuids.Remove(tag.Id);
            }

            OnPropertyChanged(nameof(AssignedTagGuids));
        }

        public bool IsTagAssigned(CharacteristicTag tag) => Item.AssignedTagGuids.Any(g => g == tag.Id);

        public override void ValidateAllProperties()
        {
            ValidationResult = _validator.Validate(this);
            // False, so only the row's own messages are joined.
            AggregatedErrorMessages = GetAggregatedErrorMessages(false);
            base.ValidateAllProperties();
        }
    }
}
