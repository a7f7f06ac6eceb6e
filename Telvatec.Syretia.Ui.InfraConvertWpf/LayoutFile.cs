/*
 * Captures and restores the main window's layout: the maximized flag and bounds,
 * NewCharDialogPosition, and the AvalonDock docking layout as XML text. FromMainWindow builds an
 * instance from a live window. Apply writes one back and needs both WindowState and DockingLayout
 * to be set.
 */
using System.IO;
using System.Linq;
using System.Windows;
using AvalonDock.Layout.Serialization;
using AvalonDock;
using Telvatec.Syretia.Ui.ViewModels;

namespace Telvatec.Syretia.Ui.InfraConvertWpf;

public class LayoutFile
{
	public WindowState WindowState { get; set; }

	public Point NewCharDialogPosition { get; set; }

	public string DockingLayout { get; set; }

	private static LayoutFile FromDockingManager(DockingManager dockingManager)
	{
		using (StringWriter textWriter = new StringWriter())
		{
			new XmlLayoutSerializer(dockingManager).Serialize(textWriter);

			return new LayoutFile
			{
				DockingLayout = textWriter.ToString(),
			};
		}
	}

	public static LayoutFile FromMainWindow(MainWindow window)
	{
		var file = FromDockingManager(window.DockingManager);
		file.WindowState = new WindowState
		{
			IsMaximized = window.WindowState == System.Windows.WindowState.Maximized,
			Top = window.Top,
			Left = window.Left,
			Width = window.Width,
			Height = window.Height,
		};
		file.NewCharDialogPosition = window.NewCharDialogPosition;
		return file;
	}

	public void Apply(MainWindow window)
	{
		window.WindowState = WindowState.IsMaximized ? System.Windows.WindowState.Maximized : System.Windows.WindowState.Normal;
		// Manual start location makes the window use the stored Top and Left instead of placing
		// itself at first show.
		window.WindowStartupLocation = WindowStartupLocation.Manual;
		window.Width = WindowState.Width;
		window.Height = WindowState.Height;
		window.Top = WindowState.Top;
		window.Left = WindowState.Left;
		window.NewCharDialogPosition = NewCharDialogPosition;

		var serializer = new XmlLayoutSerializer(window.DockingManager);
		// Each serialized pane element is matched to a workspace tool by ContentId. Elements
		// without a ContentId are cancelled, and an id with no matching tool yields null content.
		serializer.LayoutSerializationCallback += (_, args) =>
		{
			if (args.Model.ContentId == null)
			{
				args.Cancel = true;
			}

			args.Content = window.Workspace.Tools.FirstOrDefault(t => t.ContentId == args.Model.ContentId);
		};

		using (var stringReader = new StringReader(DockingLayout))
		{
			serializer.Deserialize(stringReader);
		}
	}
}
