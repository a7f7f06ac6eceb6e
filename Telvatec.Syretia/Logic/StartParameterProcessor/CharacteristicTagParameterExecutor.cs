/*
 * Applies characteristic tag start parameters to a project, one entry at a time in collection
 * order. If any entry asks for "ResetDefault", all tags of the project are deleted once before the
 * loop. Each entry is then added, updated or removed according to its Action, checked against the
 * tag stored under the same Id. Exceptions are not caught here, so the first failing entry ends
 * the run and later entries are not applied.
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

	public class CharacteristicTagParameterExecutor
	{
		[Inject]
		public ICharacteristicTagLogic CharacteristicTagLogic { get; set; }

		[Inject]
		public ILogging Logger { get; set; }


		#region Methods
		public void Execute(ICollection<CharacteristicTagParameter> tagParameters, Project project)
		{
			Logger.Trace(nameof(Execute));
			if (project == null) return;
			if (tagParameters == null) return;
			// The delete runs before any entry is handled, so every entry, including earlier ones
			// in the list, works against the emptied tag set.
			if (tagParameters.Any(f => "ResetDefault".Equals(f.Action, StringComparison.OrdinalIgnoreCase)))
				this.CharacteristicTagLogic.DeleteAll(project);
			foreach (CharacteristicTagParameter tagParameter in tagParameters)
			{
				if (tagParameter == null)
					continue;
				this.ExecuteCharacteristicTagAction(tagParameter, project);
			}
		}
		#endregion


		#region Private
		private void ExecuteCharacteristicTagAction(CharacteristicTagParameter tagParameter, Project project)
		{
			if (project == null)
				return;
			if (tagParameter == null)
				return;
			// The lookup runs before the Action is examined, so an entry with an unrecognized
			// Action still reads the store and then does nothing.
			CharacteristicTag existingTag = this.CharacteristicTagLogic.Get(tagParameter.CharacteristicTag.Id);
			if ("Add".Equals(tagParameter.Action, StringComparison.OrdinalIgnoreCase))
			{
				if (existingTag == null)
				{
					this.CharacteristicTagLogic.Add(tagParameter.CharacteristicTag, project, true);
				}
				else
				{
					throw new Exception($"CharacteristicTag with GUID \"{tagParameter.CharacteristicTag.Id}\" already exists");
				}
			}
			else if ("AddOrUpdate".Equals(tagParameter.Action, StringComparison.OrdinalIgnoreCase) || "ResetDefault".Equals(tagParameter.Action, StringComparison.OrdinalIgnoreCase))
			{
				if (existingTag == null)
				{
					CharacteristicTagLogic.Add(tagParameter.CharacteristicTag, project, true);
				}
				else
				{
					this.CharacteristicTagLogic.Update(tagParameter.CharacteristicTag, true);
				}
			}
			else if ("Update".Equals(tagParameter.Action, StringComparison.OrdinalIgnoreCase))
			{
				if (existingTag != null)
				{
					this.CharacteristicTagLogic.Update(tagParameter.CharacteristicTag, true);
				}
				else
				{
					throw new Exception($"Found no CharacteristicTag with GUID \"{tagParameter.CharacteristicTag.Id}\" to modify");
				}
			}
			else if ("Remove".Equals(tagParameter.Action, StringComparison.OrdinalIgnoreCase))
			{
				// Removing a tag that does not exist is ignored without error, unlike "Update",
				// which throws.
				if (existingTag == null)
					return;
				CharacteristicTagLogic.Delete(tagParameter.CharacteristicTag, true);
			}
		}
		#endregion
	}
}
