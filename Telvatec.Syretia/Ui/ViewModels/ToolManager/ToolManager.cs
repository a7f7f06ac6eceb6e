/*
 * Routes workspace mouse and keyboard input to the selected tool, queuing most tool calls through
 * Commander.BeginRun. SetActiveTool uninitializes the old tool and records it as the return target
 * when the new tool is stacked. It then sets Tool, which syncs ActiveTool and publishes
 * ActiveToolChangedEvent. Tools report back through CursorChanged, which swaps ActiveCursor while
 * remembering one earlier cursor, and through ToolFinished, which restores the remembered tool or
 * falls back to None. Initialize must run before input arrives so that handlers are attached and a
 * tool is active; after ClearTools disposes every tool, selection is refused.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.Events;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Telvatec.Syretia.Ui.ViewModels.Events;
using Telvatec.Syretia.Ui.ViewModels.ToolManager.DataClasses;
using Telvatec.Syretia.Ui.ViewModels.ToolManager.Tools;
using Ninject;
using Application = System.Windows.Application;

namespace Telvatec.Syretia.Ui.ViewModels.ToolManager
{
	/// <summary>
	/// Manages the tool system for the workspace. The workspace recieves mouse events from the window and forwards to
	/// the tool manager, which forwards to the active tool (ie: Pan, Zoom, etc)
	/// </summary>
	public class ToolManager :
		ViewModel,
		ISubscriber<ProjectClosedEvent>,
		ISubscriber<ActiveDocumentChangedEvent>
	{
		#region Inner Types

		// ReSharper disable IdentifierTypo
		private enum MetricsParameter
		{
			/// <summary>
			/// Indexes passed to GetSystemMetrics for the system drag threshold width and height.
			/// </summary>
			SmCxdrag = 68,
			SmCydrag = 69
		}

		#endregion Inner Types

		#region Fields

		private const string ToolNamesNone = "None";

		/// <summary>
		/// Read once per process. OnMouseMove compares half of each value with the distance from
		/// the press point.
		/// </summary>
		private static readonly double DragSizeX = GetSystemMetrics(MetricsParameter.SmCxdrag);
		private static readonly double DragSizeY = GetSystemMetrics(MetricsParameter.SmCydrag);
		/// <summary>
		/// Tool to return to when a stacked tool finishes; null when the current tool was not
		/// entered on top of another.
		/// </summary>
		private ToolBase _lastTool;
		/// <summary>
		/// True only once every tool reports disposed; SetActiveTool and project-close handling
		/// then do nothing.
		/// </summary>
		private bool _areToolsDisposed;
		private ToolEnum _activeToolEnum;
		private ToolBase _tool;
		/// <summary>
		/// Latest pointer position waiting for a queued OnMouseMove; a non-null value means a call
		/// is already pending.
		/// </summary>
		private Point? _nextMouseMovePosition;
		private Cursor _activeCursor;
		/// <summary>
		/// One level of cursor memory: after New A and then New B, Reset returns to A, not to the
		/// cursor shown before A.
		/// </summary>
		private Cursor _lastCursor;
		/// <summary>
		/// Button of the current press; while it is non-null, further presses are rejected and drag
		/// detection is active.
		/// </summary>
		private MouseButton? _mouseDownKey;
		private Point _mouseDownPoint;
		/// <summary>
		/// Set once movement passes the drag threshold; it suppresses the single-click callback and
		/// is cleared on mouse up.
		/// </summary>
		private bool _isDragging;
		/// <summary>
		/// Guards _nextMouseMovePosition between the input thread and the queued Commander work.
		/// </summary>
		private readonly object _mouseMoveLock = new object();

		#endregion Fields

		#region NInject

		[Inject]
		public Commander Commander { get; set; }

		[Inject]
		public ILogging Logger { get; set; }

		[Inject]
		public ISettingsManager SettingsManager { get; set; }

		[Inject]
		public ToolBase[] Tools { get; set; }
		
		[Inject]
		public IDialogService DialogService { get; set; }

		[Inject]
		public Workspace Workspace { get; set; }
		#endregion NInject

		#region Properties
		public StampTool StampTool => Tools.OfType<StampTool>().FirstOrDefault();
		public AnnotationTool AnnotationTool => Tools.OfType<AnnotationTool>().FirstOrDefault();

		public ToolEnum ActiveTool
		{
			get => _activeToolEnum;
			set
			{
				// An unchanged value returns early, and this also stops the loop where Tool's
				// setter assigns ActiveTool back.
				if (!SetProperty(ref _activeToolEnum, value))
				{
					return;
				}
				// Enum member names double as tool names, e.g. ToolEnum.None selects the tool
				// named "None".
				var toolName = _activeToolEnum.ToString();
				SetActiveTool(toolName);
			}
		}

		public ToolBase Tool
		{
			get => _tool;
			private set
			{
				if (!SetProperty(ref _tool, value))
				{
					return;
				}
				// Tool.Name must be an exact ToolEnum member name, or Enum.Parse throws.
				ActiveTool = (ToolEnum) Enum.Parse(typeof(ToolEnum), _tool.Name);
				PublishEvent(new ActiveToolChangedEvent(ActiveTool));
			}
		}

		public Cursor ActiveCursor
		{
			get => _activeCursor;
			protected set
			{
				// With no WPF application the value is set at once; otherwise the change is queued
				// on the dispatcher, so a read right after assignment may still return the old
				// cursor.
				if (Application.Current == null)
				{
					SetProperty(ref _activeCursor, value);
				}
				else
				{
					Application.Current?.Dispatcher.BeginInvoke(
						new Func<bool>(
							() => SetProperty(ref _activeCursor, value)),
						DispatcherPriority.Normal);
				}
			}
		}

		public bool IsDragging => _isDragging;
		#endregion Properties

		#region Methods

		[DllImport("user32.dll")]
		// ReSharper disable once InconsistentNaming
		private static extern uint GetSystemMetrics(MetricsParameter nIndex);

		public override void Initialize()
		{
			base.Initialize();

			// These subscriptions, removed again in ClearTools, link tool callbacks to cursor
			// swapping and tool switching.
			foreach (var tool in Tools)
			{
				tool.CursorChanged += OnCursorChanged;
				tool.ToolFinished += OnToolFinished;
			}

			// Starts with the None tool, or with the first injected tool if no tool has that name.
			SetActiveTool(ToolNamesNone);
		}

		public void OnEventHandler(ProjectClosedEvent e)
		{
			if (_areToolsDisposed)
			{
				return;
			}

			StampTool.Reset();
			// Assigning Tool directly skips the UnInitializeTool, InitializeTool and _lastTool
			// handling that SetActiveTool performs.
			Tool = Tools.First(t => t.Name == ToolEnum.None.ToString());
		}

		private void OnCursorChanged(object sender, CursorChangedEventArgs e)
		{
			Logger.Trace(nameof(OnCursorChanged));

			if (e == null)
			{
				return;
			}

			switch (e.CursorState)
			{
				// A New request without a cursor leaves the cursor unchanged.
				case CursorChangedEventArgs.State.New:
					if (e.NewCursor != null)
					{
						_lastCursor = ActiveCursor;
						ActiveCursor = e.NewCursor;
					}

					break;
				// Reset with no remembered cursor sets ActiveCursor to null.
				case CursorChangedEventArgs.State.Reset:
					ActiveCursor = _lastCursor;
					_lastCursor = null;
					break;
				default:
					break;
			}
		}


		private void OnToolFinished(object sender, ToolFinishedEventArgs e)
		{
			if (_lastTool != null)
			{
				// The previous tool is restored only when one was recorded and the finishing tool
				// is stacked; otherwise None is selected.
				if (Tool?.IsCursorStacked ?? false)
				{
					Tool?.UnInitializeTool();
					// Restoring through the setter leaves _lastTool as it was and republishes the
					// active-tool change.
					Tool = _lastTool;
					Tool?.InitializeTool();
					return;
				}
			}

			SetActiveTool(ToolNamesNone);
		}

		#region Events

		public void OnMouseWheel(IInputElement element, MouseWheelEventArgs e, Point scaledPoint)
		{
			// Scrolling over another document's view makes that document active before the wheel
			// delta is queued for the tool.
			if (element is FrameworkElement frameworkElement)
			{
				if (frameworkElement.DataContext is DocumentVersionViewModel documentVM)
				{
					if (documentVM != _tool.DocumentVersionViewModel)
					{
						Workspace.SetActiveDocument(documentVM);
					}
				}
			}

			var delta = e.Delta;
			Commander.BeginRun(() => _tool?.OnMouseWheel(scaledPoint, delta));
		}

		public bool OnMouseDown(IInputElement element, MouseButtonEventArgs e, Point scaledPoint)
		{
			// Only left, middle and right presses are taken; other buttons return false.
			switch (e.ChangedButton)
			{
				case MouseButton.Left:
				case MouseButton.Middle:
				case MouseButton.Right:
					break;
				default:
					return false;
			}

			// A second button pressed while one is held is rejected until the first is released.
			if (_mouseDownKey != null)
			{
				return false;
			}

			if (element is FrameworkElement frameworkElement)
			{
				if (frameworkElement.DataContext is DocumentVersionViewModel documentVM)
				{
					if (documentVM != _tool.DocumentVersionViewModel)
					{
						Workspace.SetActiveDocument(documentVM);
					}
				}
			}

			// Capture keeps up and move events on this element even after the pointer leaves it.
			Mouse.Capture(element);
			var modifiers = Keyboard.Modifiers;
			// The Caps Lock toggle state is only passed to the double-click handler.
			var capsLock = Keyboard.GetKeyStates(Key.Capital).HasFlag(KeyStates.Toggled);
			_mouseDownKey = e.ChangedButton;
			_mouseDownPoint = scaledPoint;
			switch (e.ChangedButton)
			{
				case MouseButton.Left:
					// A double click ends the press at once: clearing _mouseDownKey makes the
					// following mouse up return early and keeps any drag from starting.
					if (e.ClickCount == 2)
					{
						_mouseDownKey = null;
						Mouse.Capture(null);
						Commander.BeginRun(() => _tool?.OnMouseLeftDoubleClick(_mouseDownPoint, modifiers, capsLock));
					}
					else
					{
						Commander.BeginRun(() => _tool?.OnMouseLeftButtonDown(_mouseDownPoint, modifiers));
					}
				
					break;
				case MouseButton.Middle:
					Commander.BeginRun(() => _tool?.OnMouseMiddleButtonDown(_mouseDownPoint, modifiers));
					break;
				case MouseButton.Right:
					Commander.BeginRun(() => _tool?.OnMouseRightButtonDown(_mouseDownPoint, modifiers));
					break;
			}

			// True tells the caller that the press was taken.
			return true;
		}

		public void OnMouseUp(IInputElement element, MouseButtonEventArgs e, Point scaledPoint)
		{
			// Releases without a tracked press, such as after a double click, are ignored.
			if (_mouseDownKey == null)
			{
				return;
			}

			Mouse.Capture(null);
			_mouseDownKey = null;

			var modifiers = Keyboard.Modifiers;

			// When SetPoint returns true, or there is no tool, no button-up callbacks are queued.
			if (_tool?.SetPoint(scaledPoint) == false)
			{
				switch (e.ChangedButton)
				{
					case MouseButton.Left:
						Commander.BeginRun(() => _tool?.OnMouseLeftButtonUp(scaledPoint, modifiers));
						// A left release without a drag also counts as a single click, queued
						// after the button-up call.
						if (_isDragging == false)
						{
							Commander.BeginRun(() => _tool?.OnMouseLeftSingleClick(scaledPoint, modifiers));
						}
						break;
					case MouseButton.Middle:
						Commander.BeginRun(() => _tool?.OnMouseMiddleButtonUp(scaledPoint, modifiers));
						break;
					case MouseButton.Right:
						Commander.BeginRun(() => _tool?.OnMouseRightButtonUp(scaledPoint, modifiers));
						break;
				}
			}
			// The drag state is cleared whatever SetPoint returned.
			_isDragging = false;
		}

		public void OnMouseMove(IInputElement element, MouseEventArgs e, Point point)
		{
			if (Tool == null)
			{
				Logger.Error("Tool is null!");
				return;
			}
			var modifiers = Keyboard.Modifiers;
			Commander.BeginRun(() =>
			{
				if (_isDragging == false && _mouseDownKey != null)
				{
					// Example: with a threshold of 4, a press at (10,10) followed by a move to
					// (12.5,10) exceeds 2 on X and starts a drag from (10,10).
					if (Math.Abs(_mouseDownPoint.X - point.X) > DragSizeX / 2 || Math.Abs(_mouseDownPoint.Y - point.Y) > DragSizeY / 2)
					{
						_isDragging = true;
						Tool.OnStartDrag(_mouseDownPoint, (MouseButton)_mouseDownKey, modifiers);
					}
				}
			});
			// Moves over a document other than the tool's own are dropped, after the drag check
			// has been queued.
			if (element is FrameworkElement frameworkElement)
			{
				if (frameworkElement.DataContext is DocumentVersionViewModel documentVM)
				{
					if (documentVM != _tool.DocumentVersionViewModel)
					{
						return;
					}
				}
			}

			if (_tool.TrackMouse(point))
			{
				// no mouse move tracking when tracked already
				return;
			}

			//with smaller changes we can reduce the load on the cad kernel!
			lock (_mouseMoveLock)
			{
				// Coalescing: while a call is pending, newer positions only overwrite the stored
				// point, so a burst of moves yields one OnMouseMove with the latest position.
				if (_nextMouseMovePosition != null)
				{
					Logger.Trace($"Store mouse move position {point}");
					_nextMouseMovePosition = point;
					return;
				}
				_nextMouseMovePosition = point;
			}

			Commander.BeginRun(() =>
			{
				Point mouseMove;
				lock (_mouseMoveLock)
				{
					// Clearing the slot under the lock lets the next move queue a fresh call.
					if (_nextMouseMovePosition == null)
					{
						Logger.Warn("NextMouseMovePosition has no value");
						return;
					}
					mouseMove = _nextMouseMovePosition.Value;
					_nextMouseMovePosition = null;
					Logger.Trace($"Consume mouse move position {mouseMove}");
				}
				_tool.OnMouseMove(mouseMove);
			});
		}

		public void OnKeyDown(IInputElement element, KeyEventArgs e)
		{
			try
			{
				var modifiers = Keyboard.Modifiers;
				// The tool sees the key synchronously first so that it can set Handled; base
				// handling is queued only if it did not.
				_tool?.OnKeyDown(e, modifiers);
				if (!e.Handled)
				{
					Commander.BeginRun(() => _tool?.OnKeyDownBase(e, modifiers));
				}
			}
			catch (Exception ex)
			{
				// Exceptions reaching here go to a dialog instead of back to the input handler.
				this.DialogService.ShowExceptionDialog(ex);
			}
		}

		public void OnKeyUp(IInputElement element, KeyEventArgs e)
		{
			try
			{
				var modifiers = Keyboard.Modifiers;
				Commander.BeginRun(() => _tool?.OnKeyUp(e, modifiers));
			}
			catch (Exception ex)
			{
				this.DialogService.ShowExceptionDialog(ex);
			}
		}

		public void OnEventHandler(ActiveDocumentChangedEvent e)
		{
			foreach (var tool in Tools)
			{
				// Every tool is told of the change, not only the active one; a document that is
				// not a DocumentVersionViewModel arrives as null.
				tool.OnDocumentChanged(e.NewDocument as DocumentVersionViewModel);
			}
		}
		#endregion Events

		public void ClearTools()
		{
			Logger.Trace(nameof(ClearTools));

			_lastTool = null;
			
			foreach (var tool in Tools)
			{
				tool.CursorChanged -= OnCursorChanged;
				tool.ToolFinished -= OnToolFinished;
				tool.Dispose();
			}

			// Tools stay in the array after disposal, so this flag is what stops later selection.
			_areToolsDisposed = Tools.All(x => x.IsDisposed);
		}

		protected override void DisposeManaged()
		{
			Logger.Trace(nameof(DisposeManaged));

			ClearTools();

			base.DisposeManaged();
		}


		public bool SetActiveTool(string toolName)
		{
			Logger.InfoFunction(toolName);
			if (_areToolsDisposed)
			{
				return false;
			}
			// Matching ignores case, e.g. "none" finds the None tool; an unknown name falls back
			// to the first injected tool, and First throws if there are no tools.
			var tool = Tools.FirstOrDefault(x => x.Name.Equals(toolName, StringComparison.OrdinalIgnoreCase));
			if (tool == null)
			{
				tool = Tools.First();
			}

			// The outgoing tool is uninitialized even when the same tool is selected again.
			// Example: with Pan active, selecting a stacked tool records Pan, while selecting a
			// tool that is not stacked clears _lastTool.
			Tool?.UnInitializeTool();
			// A stacked tool hands control back to the tool it interrupted when it finishes.
			_lastTool = tool.IsCursorStacked && Tool != tool ? Tool : null;
			// Assigning Tool updates ActiveTool and publishes the change before the new tool is
			// initialized.
			Tool = tool;
			Tool.InitializeTool();
			return true;
		}

		#endregion Methods
	}
}
