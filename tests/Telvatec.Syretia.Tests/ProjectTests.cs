using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic;
using Xunit;

namespace Telvatec.Syretia.Tests
{
    public class ProjectTests
    {
        [Fact]
        public void NewProjectIsSavedClosedAndOpenedAgain()
        {
            using var program = new ProgramUnderTest();
            var projects = program.Get<IProjectLogic>();

            Assert.True(projects.Create(new ProjectDescriptor { Title = "Pump" }, true));
            var file = program.PathOf("Pump.icpx");
            projects.Save(projects.ActiveProject, file);
            projects.Close();

            var project = projects.Open(file);
            Assert.Equal("Pump", project.Title);
            Assert.Equal("A", Assert.Single(project.InspectionPlanVersions).Version);
        }
    }
}
