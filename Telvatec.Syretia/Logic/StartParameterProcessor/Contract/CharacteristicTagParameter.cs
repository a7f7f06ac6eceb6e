using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic.StartParameterProcessor.Contract
{
	/// <summary>
	/// A characteristic tag to "Add", "AddOrUpdate", "Update" or "Remove"; "ResetDefault" first
	/// deletes all tags of the project.
	/// </summary>
	public class CharacteristicTagParameter
	{
		public string Action { get; set; }

		public CharacteristicTag CharacteristicTag { get; set; }
	}
}
