/*
 * Applies characteristic start parameters to a project in two steps, run in this order by Execute.
 * First, entries whose Action is "Update" write their tags and special category through the
 * injected characteristic logic. Second, every project characteristic that no entry supplies tags
 * for gets the default tag alone, and this step runs even when the parameter collection is null.
 */
namespace Telvatec.Syretia.Logic.StartParameterProcessor
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Telvatec.Syretia.CrossCutting.Common;
	using Telvatec.Syretia.CrossCutting.DataModel;
	using Telvatec.Syretia.Logic.StartParameterProcessor.Contract;
	using Ninject;

	public class CharacteristicParameterExecutor
	{
		[Inject]
		public ILogging Logger { get; set; }
		#region Module
		#region CharacteristicLogic
		[Inject]
		public ICharacteristicLogic CharacteristicLogic { get; set; }
		#endregion
		#endregion


		#region Methods
		public void Execute(ICollection<CharacteristicParameter> characteristicParameters, CharacteristicTag defaultTag, Project project)
		{
			Logger.Trace(nameof(Execute));
			// Action is compared ignoring case. "Remove" and any other action leave the
			// characteristic untouched here, but such entries still count in the default-tag step.
			if (characteristicParameters != null)
				foreach (CharacteristicParameter characteristic in characteristicParameters)
					if (!"Remove".Equals(characteristic.Action, StringComparison.OrdinalIgnoreCase))
						if ("Update".Equals(characteristic.Action, StringComparison.OrdinalIgnoreCase))
							UpdateCharacteristic(characteristic);

			SetCharacteristicsDefaultTag(characteristicParameters, defaultTag, project);
		}

		#region Private

		private void UpdateCharacteristic(CharacteristicParameter characteristic)
		{
			// The model carries only the Id, so the logic layer receives identifiers rather than a
			// loaded characteristic.
			Characteristic characteristicModel = new() { Id = characteristic.CharacteristicId };
			if (characteristic.CharacteristicTags != null)
				UpdateCharacteristicTag(characteristic.CharacteristicTags, characteristicModel, true);
			// A special-category failure is logged in the callee and the loop goes on; a failing
			// tag update is not caught and ends Execute.
			if (characteristic.SpecialCategory.HasValue)
				UpdateCharacteristicSpecialCategory(characteristic.SpecialCategory.Value, characteristicModel);
		}

		private void UpdateCharacteristicTag(IEnumerable<Guid> characteristicTags, Characteristic characteristicModel, bool considerCompareSource)
		{
			if (characteristicTags == null)
				return;
			if (characteristicModel == null)
				return;
			if (CharacteristicLogic == null)
				return;
			// Each Guid becomes a CharacteristicTag with only its Id set; considerCompareSource is
			// true for explicit updates and false for the default tag.
			System.Collections.Generic.ICollection<CharacteristicTag> tags = characteristicTags.ToList().Select(c => new CharacteristicTag() { Id = c }).ToList();
			CharacteristicLogic.UpdateTags(characteristicModel, tags, true, considerCompareSource);
		}

		private void UpdateCharacteristicSpecialCategory(Guid specialCategory, Characteristic characteristic)
		{
			if (characteristic == null)
				return;
			try
			{
				characteristic.SpecialCategoryId = specialCategory;
				CharacteristicLogic.UpdateSpecialCategory(characteristic, true, true);
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Cannot modify specialcategory for chararacteristic {0}", characteristic.Id);
			}
		}

		private void SetCharacteristicsDefaultTag(ICollection<CharacteristicParameter> characteristicParameters, CharacteristicTag defaultCharacteristicTag, Project project)
		{
			Logger.Trace(nameof(SetCharacteristicsDefaultTag));

			if (defaultCharacteristicTag == null)
				return;

			characteristicParameters = characteristicParameters ?? new List<CharacteristicParameter>();

			// A characteristic is skipped when any entry with non-null tags names it by Id,
			// CompareSourceId or DirectCompareSourceId. Example: one entry for A with tags, and
			// characteristics A, B (CompareSourceId A) and C; only C receives the default tag.
			foreach (Characteristic characteristic in CharacteristicLogic.Get(project))
				if (characteristic != null)
					if (!characteristicParameters.Any(c => (c.CharacteristicId == characteristic.Id || c.CharacteristicId == characteristic.CompareSourceId || c.CharacteristicId == characteristic.DirectCompareSourceId) && c.CharacteristicTags != null))
						try
						{
							System.Collections.Generic.ICollection<Guid> tags = new List<Guid>() { defaultCharacteristicTag.Id };
							UpdateCharacteristicTag(tags, characteristic, false);
						}
						catch (Exception ex)
						{
							Logger.Error(ex, "Cannot reset tag for chararacteristic {0}", characteristic.Id);
						}
		}
		#endregion
		#endregion
	}
}
