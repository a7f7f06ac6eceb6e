using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	public interface ICadCommandsFactory
	{
		/// <summary>
		/// Creates new cad commands, with a new drawing, for the document version.
		/// </summary>
		ICadCommands CreateCommands(DocumentVersion documentVersion);
	}
}
