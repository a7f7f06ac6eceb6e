/*
 * A trigger action that runs a bound command when its trigger fires, and keeps its own IsEnabled
 * in step with that command's CanExecute. Setting Command goes through OnCommandChanged, which
 * subscribes to CanExecuteChanged on the new command and recomputes the enabled state at once;
 * later CanExecuteChanged events recompute it again. Routed commands are queried and executed with
 * both CommandParameter and CommandTarget, other commands with CommandParameter alone. While
 * SyncOwnerIsEnabled is true, which is the default, the computed state is also copied to the
 * target element.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Helper;

/// <summary>
/// This Trigger allows us to invoke a command from a DataBinding
/// </summary>
/// <summary>
/// Die Klasse ist notwendig, da die Felder der ButtonAction nicht gebunden werden können, die dieser Klasse hingegen alle gebindet werden können.
/// </summary>
public class CommandTrigger : TargetedTriggerAction<FrameworkElement>, ICommandSource
{
    #region Command
    /// <summary>
    /// Bindable, unlike the fields of a plain button action; every change runs OnCommandChanged.
    /// </summary>
    public ICommand Command { get => (ICommand)base.GetValue(CommandProperty); set => base.SetValue(CommandProperty, value); }

    public static readonly DependencyProperty CommandProperty =
        DependencyProperty.Register("Command", typeof(ICommand), typeof(CommandTrigger), new PropertyMetadata(null, OnCommandChanged));

    private static void OnCommandChanged(DependencyObject action, DependencyPropertyChangedEventArgs e)
    {
        ((CommandTrigger)action)._RefreshCommandHandling((ICommand)e.OldValue, (ICommand)e.NewValue);
    }
    #endregion

    #region CommandParameter
    /// <summary>
    /// Passed to both CanExecute and Execute; changing it alone does not recompute the enabled
    /// state.
    /// </summary>
    public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
    public static readonly DependencyProperty CommandParameterProperty =
        DependencyProperty.Register("CommandParameter", typeof(object), typeof(CommandTrigger), new UIPropertyMetadata());
    #endregion

    #region CommandTarget
    /// <summary>
    /// Only used for routed commands, where it names the element from which the command is routed.
    /// </summary>
    public IInputElement CommandTarget { get => (IInputElement)GetValue(CommandTargetProperty); set => SetValue(CommandTargetProperty, value); }
    public static readonly DependencyProperty CommandTargetProperty =
        DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(CommandTrigger), new PropertyMetadata());
    #endregion

    /// <summary>
    /// When false, only the trigger's own IsEnabled follows CanExecute and the target element's
    /// IsEnabled is left alone.
    /// </summary>
    public bool SyncOwnerIsEnabled
    {
        get { return (bool)GetValue(SyncOwnerIsEnabledProperty); }
        set { SetValue(SyncOwnerIsEnabledProperty, value); }
    }
    public static readonly DependencyProperty SyncOwnerIsEnabledProperty =
        DependencyProperty.Register("SyncOwnerIsEnabled", typeof(bool), typeof(CommandTrigger), new PropertyMetadata(true));

    private void _RefreshCommandHandling(ICommand oldCommand, ICommand newCommand)
    {
        if (oldCommand != null)
            oldCommand.CanExecuteChanged -= (sender, args) => _UpdateCanExecute();
        if (newCommand != null)
            newCommand.CanExecuteChanged += (sender, args) => _UpdateCanExecute();
        _UpdateCanExecute();
    }

    /// <summary>
    /// With no command it returns early, so the trigger and target keep whatever enabled state they
    /// last had.
    /// </summary>
    private void _UpdateCanExecute()
    {
        if (Command == null)
            return;

        if (Command is RoutedCommand)
            IsEnabled = ((RoutedCommand)Command).CanExecute
                      (CommandParameter, CommandTarget);
        else
            IsEnabled = Command.CanExecute(CommandParameter);

        if (Target != null && SyncOwnerIsEnabled)
            Target.IsEnabled = IsEnabled;
    }

    /// <summary>
    /// This method is invoked when the Action is executed,
    /// In this case we will invoke the Command on the Source
    /// </summary>
    /// <param name="parameter">Ignored</param>
    protected override void Invoke(object parameter)
    {
        // The trigger's argument is never used; the command always receives CommandParameter.
        if (Command == null) return;

        if (Command is RoutedCommand)
            ((RoutedCommand)Command).Execute
               (CommandParameter, CommandTarget);
        else
            Command.Execute(CommandParameter);
    }
}
