using System.Collections.Generic;
using System.Linq;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.Events;
using Xunit;

namespace Telvatec.Syretia.Tests
{
    public class InspectionPlanVersionTests
    {
        [Fact]
        public void PlanVersionIsAddedRenamedAndDeletedAndTheExplorerIsTold()
        {
            using var program = new ProgramUnderTest();
            var project = program.NewProject();
            var planVersions = program.Get<IInspectionPlanVersionLogic>();
            var added = program.Record<InspectionPlanVersionAddedEvent>();
            var updated = program.Record<InspectionPlanVersionUpdatedEvent>();
            var deleted = program.Record<InspectionPlanVersionDeletedEvent>();

            var planVersion = new InspectionPlanVersion
            {
                Title = "Series", Version = "B",
                Attributes = new List<InspectionPlanVersionAttribute> { new InspectionPlanVersionAttribute { Key = "Customer", Value = "ACME" } }
            };
            planVersions.Add(planVersion, project);
            planVersions.Update(new InspectionPlanVersion { Id = planVersion.Id, Title = "Serial", Version = "B", Attributes = planVersion.Attributes });

            var renamed = planVersions.Get(project, "serial", "b").Single();
            Assert.Equal("ACME", planVersions.GetAttributes(renamed).Single(a => a.Key == "Customer").Value);
            planVersions.Delete(renamed);

            Assert.Single(added);
            Assert.Single(updated);
            Assert.Single(deleted);
            Assert.Equal("A", planVersions.Get(project).Single().Version);
        }

        [Fact]
        public void DeletingAPlanVersionDeletesItsDrawingsAndTheNextVersionFollowsTheLast()
        {
            using var program = new ProgramUnderTest();
            var project = program.NewProject();
            var planVersions = program.Get<IInspectionPlanVersionLogic>();
            var planVersion = new InspectionPlanVersion { Title = "Series", Version = "Z" };
            planVersions.Add(planVersion, project);
            program.AddDrawing(planVersion);

            Assert.Equal("AA", planVersions.GetNextFreeVersion(project));
            planVersions.Delete(planVersion);

            Assert.Empty(program.Get<IDocumentVersionLogic>().Get(project));
            Assert.Equal("B", planVersions.GetNextFreeVersion(project));
        }
    }
}
