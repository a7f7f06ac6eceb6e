namespace Telvatec.Syretia.Logic.StartParameterProcessor.Contract
{
	/// <summary>
	/// A file to add to ("Create", the default) or delete from ("Delete") the inspection plan version.
	/// </summary>
	public class FileParameter
	{
		public string Action { get; set; }

		/// <summary>
		/// Path or http(s) address of the file to add.
		/// </summary>
		public string Path { get; set; }

		/// <summary>
		/// Original file name of the document to delete.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// How layouts and pages are imported, as the import filters name it.
		/// </summary>
		public string ImportBehavior { get; set; }
	}
}
