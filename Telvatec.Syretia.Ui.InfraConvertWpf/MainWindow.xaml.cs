/*
 * Code-behind for the main docking window. It takes the Workspace from the IoC container as its
 * data context, exposes commands that reset, save and load the dock layout, and routes the
 * standard Open, New, Save, Save As and Close commands to the workspace's project commands. On
 * construction it builds the default pane layout and then applies any Layout.json found in the
 * user config directory; on closing it writes the current layout back to that file. After the
 * first render, a window whose title area lies on no screen's working area is moved onto the
 * current screen. Key and mouse handlers abort stamp positioning in the active document, close the
 * toolbar popups on Escape and forward other keys to the document's tool manager.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.ViewModels;
using AvalonDock.Layout;
using Telvatec.Syretia.Infrastructure;
using Telvatec.Syretia.Ui.InfraConvertWpf.Views;
using Newtonsoft.Json;

using Application = System.Windows.Application;

namespace Telvatec.Syretia.Ui.InfraConvertWpf
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Null whenever DataContext is not a Workspace, as in design mode, where the constructor
        /// stops before setting it.
        /// </summary>
        internal Workspace Workspace => DataContext as Workspace;

        public MainWindow()
        {
            InitializeComponent();

            // In the designer nothing past this point runs, so the three layout commands stay null
            // and no layout is built.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            // Must come first: Workspace reads DataContext, and the subscriptions below
            // dereference it.
            DataContext = IocKernel.Get<Workspace>();

            ResetLayoutCommand = new DirectCommand(ResetLayout);
            // The saved layout of the toolbar's save and load: the panes as the dock layout view
            // model writes and reads them.
            var dockLayout = IocKernel.Get<DockLayoutViewModel>();
            // Save hands over the docking layout from a fresh snapshot of this window, while load
            // hands over the DockingManager itself, so the dock layout view model can write into
            // it.
            SaveLayoutCommand = new DirectCommand(_ => dockLayout.SaveLayoutCommand.Execute(LayoutFile.FromMainWindow(this).DockingLayout));
            LoadLayoutCommand = new DirectCommand(_ => dockLayout.LoadLayoutCommand.Execute(DockingManager));
            Workspace.FocusTool += FocusTool;
            Workspace.AboutRequested += (s, e) => AboutRequested?.Invoke(this, e);

            InitCommandBinding();

            // Defaults go in first, so a missing or unreadable Layout.json still leaves a complete
            // layout.
            ResetLayout();
            LoadLayout();
        }

        /// <summary>
        /// The workspace's request for the about dialog, which the window's trigger shows.
        /// </summary>
        public event EventHandler AboutRequested;

        public ICommand ResetLayoutCommand { get; }

        public ICommand SaveLayoutCommand { get; }

        public ICommand LoadLayoutCommand { get; }

        /// <summary>
        /// Records each anchorable's ContentId and visibility, swaps in a new default tree, then
        /// restores visibility on anchorables whose ContentId matches a record. Anchorables without
        /// a match keep what the new tree gives them, and with duplicate ids the first record wins.
        /// </summary>
        private void ResetLayout(object _ = null)
        {
            // visible -> visible
            var anchorables = DockingManager.Layout.Descendents().OfType<LayoutAnchorable>().Select(a => new { Id = a.ContentId, Visible = a.IsVisible }).ToList();

            // Each read of DefaultLayout builds a brand-new tree, so nothing is shared with the
            // old layout.
            DockingManager.Layout = DefaultLayout;

            foreach (LayoutAnchorable a in DockingManager.Layout.Descendents().OfType<LayoutAnchorable>().ToList())
            {
                var l = anchorables.FirstOrDefault(y => (y.Id == a.ContentId));
                if (l != null)
                {
                    a.IsVisible = l.Visible;
                }
            }
        }

        /// <summary>
        /// Passes straight through to the settings manager; the window keeps no copy of the
        /// position.
        /// </summary>
        public Point NewCharDialogPosition
        {
            get
            {
                return Workspace.SettingsManager.NewCharDlgPosition;
            }

            set 
            {
                Workspace.SettingsManager.NewCharDlgPosition = value;
            }
        }

        /// <summary>
        /// Queued on the dispatcher, so the lookup runs after the current work finishes. A tool
        /// that object.Equals no anchorable's ContentId is ignored.
        /// </summary>
        private void FocusTool(object tool)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                LayoutAnchorable a = DockingManager.Layout.Descendents().OfType<LayoutAnchorable>().FirstOrDefault(x => object.Equals(x.ContentId, tool));
                if (a != null)
                {
                    a.IsVisible = true;
                    a.IsSelected = true;
                }
            }));
        }

        /// <summary>
        /// Horizontal root. On the left is a vertical panel with the document pane above an
        /// anchorable pane 300 units high. On the right is a vertical group 500 units wide holding
        /// two empty anchorable panes.
        /// </summary>
        private LayoutRoot DefaultLayout
        {
            get
            {
                var outer = new LayoutPanel() { Orientation = System.Windows.Controls.Orientation.Horizontal };

                var mainPanel = new LayoutPanel() { Orientation = System.Windows.Controls.Orientation.Vertical };
                var document = new LayoutDocumentPane();
                var theRest = new LayoutPanel(document) { Orientation = System.Windows.Controls.Orientation.Horizontal };
                mainPanel.Children.Add(theRest);

                outer.Children.Add(mainPanel);

                var characteristicSearchTools = new LayoutAnchorablePane() { DockHeight = new System.Windows.GridLength(300) };
                mainPanel.Children.Add(characteristicSearchTools);

                var sidePanel = new LayoutAnchorablePaneGroup() { Orientation = System.Windows.Controls.Orientation.Vertical, DockWidth = new System.Windows.GridLength(500) };
                sidePanel.Children.Add(new LayoutAnchorablePane());
                sidePanel.Children.Add(new LayoutAnchorablePane());
                outer.Children.Add(sidePanel);

                return new LayoutRoot() { RootPanel = outer };
            }
        }

        /// <summary>
        /// Any failure, from file access to malformed JSON or applying the result, is swallowed,
        /// and the layout already in place stays.
        /// </summary>
        private void LoadLayout()
        {
            try
            {
                string f = System.IO.Path.Combine(Workspace.SettingsManager.GetUserConfigDir(), "Layout.json");
                if (!System.IO.File.Exists(f))
                {
                    return;
                }

                LayoutFile layoutFile = Workspace.SettingsManager.DeserializeFromJson<LayoutFile>(f);
                layoutFile.Apply(this);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Writes the same kind of snapshot as indented JSON to the file that LoadLayout reads,
        /// replacing its contents.
        /// </summary>
        private void SaveLayout()
        {
            LayoutFile f = LayoutFile.FromMainWindow(this);
            System.IO.File.WriteAllText(System.IO.Path.Combine(Workspace.SettingsManager.GetUserConfigDir(), "Layout.json"), JsonConvert.SerializeObject(f, Formatting.Indented));
        }

        private void InitCommandBinding()
        {
            // Each binding supplies only an Executed handler; ExecuteCommand checks CanExecute at
            // the moment of execution.
            var binding1 = new CommandBinding(ApplicationCommands.Open, (s, e) => ExecuteCommand(Workspace.OpenProjectCommand, e.Parameter));
            CommandBindings.Add(binding1);

            var binding2 = new CommandBinding(ApplicationCommands.New, (s, e) => ExecuteCommand(Workspace.NewProjectCommand, e.Parameter));
            CommandBindings.Add(binding2);

            var binding3 = new CommandBinding(ApplicationCommands.Save, (s, e) => ExecuteCommand(Workspace.SaveProjectCommand, e.Parameter));
            CommandBindings.Add(binding3);

            // ApplicationCommands.SaveAs is a shared static command, so replacing its gestures
            // with Ctrl+Shift+S affects every window in the process.
            var binding4 = new CommandBinding(ApplicationCommands.SaveAs, (s, e) => ExecuteCommand(Workspace.SaveProjectAsCommand, e.Parameter));
            (binding4.Command as RoutedCommand)?.InputGestures.Clear();
            (binding4.Command as RoutedCommand)?.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Shift | ModifierKeys.Control));
            CommandBindings.Add(binding4);

            // Close likewise loses its default gestures and gets Ctrl+W instead.
            var binding5 = new CommandBinding(ApplicationCommands.Close, (s, e) => ExecuteCommand(Workspace.CloseProjectCommand, e.Parameter));
            (binding5.Command as RoutedCommand)?.InputGestures.Clear();
            (binding5.Command as RoutedCommand)?.InputGestures.Add(new KeyGesture(Key.W, ModifierKeys.Control));
            CommandBindings.Add(binding5);
        }

        /// <summary>
        /// A null command, or one whose CanExecute returns false, is skipped without notice.
        /// </summary>
        private static void ExecuteCommand(ICommand cmd, object parameter)
        {
            if (cmd != null && cmd.CanExecute(parameter))
            {
                cmd.Execute(parameter);
            }
        }

        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            EntryPoint.CloseSplashScreen();
        }

        private void MainWindow_OnClosing(object sender, CancelEventArgs e)
        {
            SaveLayout();
        }

        private void MainWindow_OnContentRendered(object sender, EventArgs e)
        {
            if (Application.Current.MainWindow == null)
            {
                return;
            }

            // A window that is already reachable keeps its size and position.
            if (IsVisibleOnAnyScreen())
            {
                return;
            }

            // Working area in device pixels, shrunk by 40 on every side: a 1920×1040 area at the
            // origin becomes 1840×960 starting at (40,40).
            var clientArea = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(Application.Current.MainWindow).Handle).WorkingArea;
            clientArea.Inflate(-40, -40);
            System.Windows.PresentationSource source = System.Windows.PresentationSource.FromVisual(this);
            
            if (source == null || source.CompositionTarget == null)
            {
                return;
            }

            // Converts device pixels to device-independent units. At 150% scaling, a width of 1840
            // becomes about 1226.67.
            System.Windows.Media.Matrix trans = source.CompositionTarget.TransformFromDevice;
            
            System.Windows.Point topleft = trans.Transform(new Point(clientArea.Left, clientArea.Top));
            // Subtracting the converted corners gives width and height in the window's own units.
            System.Windows.Vector bottomright = trans.Transform(new Point(clientArea.Right, clientArea.Bottom)) - topleft;

            Left = topleft.X;
            Top = topleft.Y;
            Width = bottomright.X;
            Height = bottomright.Y;

            // fix docking windows
            WindowState = System.Windows.WindowState.Normal;
        }

        /// <summary>
        /// Moves the window rectangle into device pixels, then tests one point: the horizontal
        /// centre, 20 pixels below the top edge. For example, Left 100 and Width 800 at 100%
        /// scaling give x = 500. Any exception, such as having no presentation source yet, counts
        /// as not visible.
        /// </summary>
        private bool IsVisibleOnAnyScreen()
        {
            // https://stackoverflow.com/questions/268257/whats-the-best-way-to-determine-if-a-points-a-x-y-coordinates-are-on-any-scree
            try
            {
                System.Windows.Media.Matrix trans = System.Windows.PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
                Rect rect = new Rect(Left, Top, Width, Height);
                rect.Transform(trans);
                foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
                {
                    var screenRect = new Rect(new Point(screen.WorkingArea.Left, screen.WorkingArea.Top), new Point(screen.WorkingArea.Right, screen.WorkingArea.Bottom));
                    if (screenRect.Contains(new Point((rect.Left + rect.Right) / 2, rect.Top + 20)))
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }

            return false;
        }

        private void MainWindow_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Shift or Ctrl alone must not cancel stamp positioning, since these keys act
            // as modifiers.
            if (e.Key is Key.LeftShift or Key.RightShift or Key.LeftCtrl or Key.RightCtrl)
            {
                return;
            }

            // Any other key asks the active document to abort; if it did abort, the key is
            // consumed and goes no further.
            if (Workspace.ActiveDocument?.AbortStampPositioning() == true)
            {
                e.Handled = true;
                return;
            }
        }

        private void MainWindow_OnPreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // do not bubble to active document's DocumentContent's element
            if (!(e.OriginalSource is System.Windows.Controls.Grid grid && grid.Name == "MainGrid"))
            {
                if (Workspace.ActiveDocument?.AbortStampPositioning() == true)
                {
                    e.Handled = true;
                    return;
                }
            }
        }

        private void MainWindow_OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only the filters popup closes here; the stamp tool and layers popups stay as they
            // are.
            MainToolBar.FiltersPopup.IsOpen = false;
        }

        private void MainWindow_OnKeyDown(object o, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                // Escape closes all three popups whenever any one is open, and is consumed. With
                // none open, Escape reaches the tool manager like any other key.
                if (MainToolBar.StampToolPopup.IsOpen || MainToolBar.FiltersPopup.IsOpen || MainToolBar.LayersPopup.IsOpen)
                {
                    MainToolBar.StampToolPopup.IsOpen = false;
                    MainToolBar.FiltersPopup.IsOpen = false;
                    MainToolBar.LayersPopup.IsOpen = false;
                    e.Handled = true;
                    return;
                }
            }
            
            if (DataContext is Workspace workspace)
            {
                // The sender is passed to the tool manager as the input element the key arrived
                // on.
                if (o is IInputElement inputElement)
                {
                    workspace.ActiveDocument?.ToolManager?.OnKeyDown(inputElement, e);
                }
            }
        }
    }
}
