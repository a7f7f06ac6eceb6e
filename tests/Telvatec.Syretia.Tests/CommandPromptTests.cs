using System.Linq;
using Telvatec.Syretia.Cad.Contract;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.DataAnalyzer;
using Telvatec.Syretia.Ui.ViewModels;
using Xunit;

namespace Telvatec.Syretia.Tests
{
    public class CommandPromptTests
    {
        [Fact]
        public void TypedCommandRunsInTheDrawingAndItsOutputComesBack()
        {
            using var program = new ProgramUnderTest();
            var drawing = program.AddDrawing(program.NewProject().InspectionPlanVersions.Single());
            var diameter = program.Get<IDataAnalyzer>().Analyze("Ø12±0.1", new Point3D(10, 10, 0), drawing, null);
            var prompt = Prompt(program, drawing);

            // The command writes every stamp as JSON, so the id of the diameter's stamp must
            // appear in the output.
            prompt.Input = "STAMPTOJSON ALL";
            prompt.RunCommand.Execute(null);

            // The answer continues the line that echoes the command.
            var line = Assert.Single(prompt.Outputs).Output;
            // The echo and the answer share a single output line.
            Assert.StartsWith("STAMPTOJSON ALL[", line);
            Assert.Contains(program.Get<ICharacteristicLogic>().Get(diameter.Id).Stamps.Single().Id.ToString(), line);
        }

        [Fact]
        public void FailingCommandShowsItsMessage()
        {
            using var program = new ProgramUnderTest();
            var prompt = Prompt(program, program.AddDrawing(program.NewProject().InspectionPlanVersions.Single()));

            // Blank input is echoed as typed, followed by a message, and the input box is then
            // cleared.
            prompt.Input = " ";
            prompt.RunCommand.Execute(null);

            Assert.Equal(new[] { " ", "No command given." }, prompt.Outputs.Select(o => o.Output));
            Assert.Equal(string.Empty, prompt.Input);
        }

        [Fact]
        public void OutputWithoutANewLineStartsTheFirstLineOfAnEmptyPrompt()
        {
            using var program = new ProgramUnderTest();
            var prompt = Prompt(program, program.AddDrawing(program.NewProject().InspectionPlanVersions.Single()));

            // There are no outputs yet, so text that ends without a newline must start the first
            // line rather than append to a missing one.
            prompt.EventAggregator.PublishEvent(new CadCommandOutputEvent(null, "Ready", false));

            Assert.Equal("Ready", Assert.Single(prompt.Outputs).Output);
        }

        /// <summary>
        /// The prompt of a drawing as DocumentVersionViewModel makes it, but without WPF's collection
        /// synchronization (Initialize), which Mono lacks: its services are the kernel's and it listens
        /// to the command output.
        /// </summary>
        private static CommandPromptViewModel Prompt(ProgramUnderTest program, DocumentVersion drawing)
        {
            var prompt = new CommandPromptViewModel(drawing)
            {
                Logger = program.Get<ILogging>(), Localizer = program.Get<ILocalization>(),
                CadCommandsScoper = program.Get<ICadCommandsScoper>(), EventAggregator = program.Get<IEventAggregator>()
            };
            // Without this subscription, command output events would never reach the prompt.
            prompt.EventAggregator.SubscribeEvent(prompt);
            return prompt;
        }
    }
}
