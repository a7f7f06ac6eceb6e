namespace Telvatec.Syretia.Ui.SharedViewModels
{
    /// <summary>
    /// A symbol that can be inserted into a text, with its explanation.
    /// </summary>
    public class Sign
    {
        public string Symbol { get; set; }

        public string ToolTip { get; set; }
    }
}
