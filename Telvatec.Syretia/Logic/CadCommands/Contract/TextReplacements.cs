using System.Collections.Generic;

namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// Font name together with its list of symbol replacements.
	/// </summary>
	public class TextReplacements
	{
		/// <summary>
		/// Font CAD description.
		/// </summary>
		public string Font { set; get; }


		/// <summary>
		/// The table CAD of replacement symbols.
		/// </summary>
		public List<Replacement> Replacements { set; get; }
	}
}
