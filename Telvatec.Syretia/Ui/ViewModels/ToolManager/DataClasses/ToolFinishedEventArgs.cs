/*
 * Argument-free event data a tool raises to signal it has finished.
 */
using System;

namespace Telvatec.Syretia.Ui.ViewModels.ToolManager.DataClasses
{
	public class ToolFinishedEventArgs : EventArgs
	{
		public ToolFinishedEventArgs() {}
	}
}
