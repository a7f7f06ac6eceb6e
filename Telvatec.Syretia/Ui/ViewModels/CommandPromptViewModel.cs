/*
 * Command prompt for one document version. Entered text is echoed as an output line and run by the
 * CAD command handler for that version, while text from CadCommandOutputEvent is added as new
 * lines or appended to the last one. Outputs is shared with the UI through WPF collection
 * synchronization, and the changes made to it in RunCommand and the event handler happen under
 * OutputsLock. After each entered command the next output is always added; later new-line outputs
 * equal to the last line are dropped.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Telvatec.Syretia.Cad.Contract;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Ninject;

namespace Telvatec.Syretia.Ui.ViewModels
{
    public class CommandPromptViewModel : ViewModel, ISubscriber<CadCommandOutputEvent>
    {
        #region Fields

        private readonly DocumentVersion _documentVersion;
        private ObservableCollection<CmdOutput> _outputs = new ObservableCollection<CmdOutput>();
        private string _input;
        private RelayCommand _runCommand;
        /// <summary>
        /// False right after a command is entered, so its first new-line output is shown even if it
        /// repeats the previous line.
        /// </summary>
        private bool _skipSameOutputs;
        /// <summary>
        /// Static, so every instance of this view model shares one lock.
        /// </summary>
        private static readonly object OutputsLock = new object();

        #endregion Fields

        #region Constructor

        public CommandPromptViewModel(DocumentVersion documentVersion)
        {
            _documentVersion = documentVersion;
        }

        #endregion Constructor

        #region Properties

        [Inject]
        public ILocalization Localizer { get; set; }

        [Inject]
        public ILogging Logger { get; set; }

        [Inject]
        public ICadCommandsScoper CadCommandsScoper { get; set; }

        public ObservableCollection<CmdOutput> Outputs
        {
            get { return _outputs; }
        }

        #endregion Properties

        /// <inheritdoc />
        public override void Initialize()
        {
            base.Initialize();
            // Lets WPF bindings read Outputs while other threads change it, as long as those
            // changes hold OutputsLock.
            BindingOperations.EnableCollectionSynchronization(Outputs, OutputsLock);
        }

        public string Input
        {
            get
            {
                return _input;
            }

            set
            {
                _input = value;
                OnPropertyChanged(nameof(Input));
            }
        }

        public ICommand RunCommand
        {
            get
            {
                // Created on first access and reused afterwards.
                return _runCommand ?? (_runCommand = new RelayCommand(DoRunCommand));
            }
        }

        public void OnEventHandler(CadCommandOutputEvent e)
        {
            Logger.Trace($"OnEventHandler(CadCommandOutputEvent)");
            if (e is null)
            {
                return;
            }

            if (e.Text.Length <= 0)
            {
                return;
            }

            Logger.Trace("CadCommandOutputEvent new Text: {0}", e.Text);
            lock (OutputsLock)
            {
                // Example: after running a command, a new-line "Done" is added and the flag is
                // set; a second new-line "Done" equals the last line and is dropped. Text without
                // a new line always goes to AddOutput and is appended.
                if (e.AddNewLine && _skipSameOutputs && Outputs.Any())
                {
                    string lastOutput = Outputs[Outputs.Count - 1].Output;
                    // A null last line also keeps the new text from being added.
                    if (lastOutput != null && e.Text != lastOutput)
                    {
                        AddOutput(e.Text, e.AddNewLine);
                    }
                }
                else
                {
                    AddOutput(e.Text, e.AddNewLine);
                }
                _skipSameOutputs = true;
            }
        }

        private void DoRunCommand(object o)
        {
            Logger.Trace($"DoRunCommand");
            if (Input == null)
            {
                return;
            }

            lock (OutputsLock)
            {
                // The entered text is echoed before execution, so output raised while the command
                // runs follows it.
                Outputs.Add(new CmdOutput(Input));
                _skipSameOutputs = false;
            }
            try
            {
                CadCommandsScoper.Get(_documentVersion).ExecuteCommandFromInput(Input);
            }
            catch (NoDocumentException)
            {
                // A missing document and a failed command are shown as output lines; any other
                // exception leaves this method before Input is cleared.
                var output = new CmdOutput(Localizer.GetLocalizedString("NoActiveDocument"));
                lock (OutputsLock)
                {
                    Outputs.Add(output);
                }
            }
            catch (CommandFailedException ex)
            {
                var output = new CmdOutput(ex.Message);
                lock (OutputsLock)
                {
                    Outputs.Add(output);
                }
            }
            Input = string.Empty;
        }

        private void AddOutput(string text, bool newLine)
        {
            if (newLine)
            {
                try
                {
                    Outputs.Add(new CmdOutput(text));
                }
                catch (InvalidOperationException e)
                {
                    Logger.Error(e, "Cannot add new Output: {0}", text);
                    // If adding a line fails, the text is kept by appending it, after a line
                    // break, to the last line.
                    Outputs[Outputs.Count - 1].Output += Environment.NewLine + text;
                }
            }
            else if (Outputs.Count == 0)
            {
                Outputs.Add(new CmdOutput(text));
            }
            else
            {
                // Appending needs at least one output line; an empty collection gets a new line
                // above instead.
                Outputs[Outputs.Count - 1].Output += text;
            }
        }
    }
}
