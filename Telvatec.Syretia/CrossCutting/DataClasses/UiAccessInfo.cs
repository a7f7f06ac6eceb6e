namespace Telvatec.Syretia.CrossCutting.DataClasses
{
    /// <summary>
    /// The access to one named user interface element.
    /// </summary>
    public class UiAccessInfo
    {
        public string AffectedElementName { get; set; }

        public AccessStatus AccessStatus { get; set; }
    }
}
