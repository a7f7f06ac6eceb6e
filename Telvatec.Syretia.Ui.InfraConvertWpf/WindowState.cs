/*
 * Main window placement stored by LayoutFile: maximized flag plus position and size.
 */
namespace Telvatec.Syretia.Ui.InfraConvertWpf;

public class WindowState
{
	public bool IsMaximized { get; set; }

	public double Top { get; set; }

	public double Left { get; set; }

	public double Width { get; set; }

	public double Height { get; set; }
}
