namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// Layer of a CAD document. Off and Hidden left null are not changed when the layer is sent
	/// to the document. Two layers are equal when name and both states are equal.
	/// </summary>
	public class Layer
	{
		public string Name { get; set; }
		public bool? Off { get; set; }
		public bool? Hidden { get; set; }

		public override bool Equals(object obj)
		{
			return obj is Layer other && Name == other.Name && Off == other.Off && Hidden == other.Hidden;
		}

		public override int GetHashCode()
		{
			return Name?.GetHashCode() ?? 0;
		}
	}
}
