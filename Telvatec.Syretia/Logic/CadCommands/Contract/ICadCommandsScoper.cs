using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// Holds the cad commands of each document version of the open project.
	/// </summary>
	public interface ICadCommandsScoper
	{
		/// <summary>
		/// Gets the cad commands of the document version, creating them on first use.
		/// </summary>
		ICadCommands Get(DocumentVersion documentVersion);

		/// <summary>
		/// Creates new cad commands for the document version, in place of any it had.
		/// </summary>
		ICadCommands Create(DocumentVersion documentVersion);

		/// <summary>
		/// Disposes the cad commands of the document version and forgets them, as its drawing is gone.
		/// </summary>
		void Remove(DocumentVersion documentVersion);

		/// <summary>
		/// Disposes the cad commands of all document versions.
		/// </summary>
		void Clear();
	}
}
