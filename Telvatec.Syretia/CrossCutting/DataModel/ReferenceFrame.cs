namespace Telvatec.Syretia.CrossCutting.DataModel
{
	/// <summary>
	/// Reference frame of the measurements of a project. The project file holds none.
	/// </summary>
	public class ReferenceFrame
	{
	}
}
