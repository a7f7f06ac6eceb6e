using System.Linq;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.DataAnalyzer;
using Telvatec.Syretia.Logic.DataClasses;
using Xunit;

namespace Telvatec.Syretia.Tests
{
    public class CompareTests
    {
        [Fact]
        public void TransferCarriesACharacteristicOverAndCompareReportsItsChange()
        {
            using var program = new ProgramUnderTest();
            var planVersion = program.NewProject().InspectionPlanVersions.Single();
            var first = program.AddDrawing(planVersion, "Rev1.dxf");
            var second = program.AddDrawing(planVersion, "Rev2.dxf");
            var diameter = program.Get<IDataAnalyzer>().Analyze("Ø12±0.1", new Point3D(10, 10, 0), first, null);
            var characteristics = program.Get<ICharacteristicLogic>();
            var compare = program.Get<ICompareLogic>();

            // The transfer copies the characteristic to the second drawing and links it to the
            // original through DirectCompareSourceId.
            compare.Transfer(first, second, false, true);
            var carried = characteristics.Get(second).Single();
            Assert.Equal((diameter.Id, "12"), (carried.DirectCompareSourceId.Value, carried.NominalValue));
            // Only the nominal value changes, so ChangedProperties must hold exactly that one
            // flag.
            carried.NominalValue = "13";
            characteristics.Update(carried, true);

            var compared = compare.CompareDocuments(first, second).Single();
            Assert.Equal((diameter.Id, carried.Id), (compared.SourceCharacteristic.Id, compared.TargetCharacteristic.Id));
            Assert.Equal(ChangedPropertiesFlags.NominalValue, compared.ChangedProperties);
        }

        [Fact]
        public void DrawingComparedWithItselfHasNoChanges()
        {
            using var program = new ProgramUnderTest();
            var drawing = program.AddDrawing(program.NewProject().InspectionPlanVersions.Single());
            program.Get<IDataAnalyzer>().Analyze("Ø12±0.1", new Point3D(10, 10, 0), drawing, null);

            // Using the drawing as both source and target pairs each characteristic with itself,
            // so nothing may count as changed.
            var compared = program.Get<ICompareLogic>().CompareDocuments(drawing, drawing).Single();

            Assert.Equal(ChangeStateEnum.NoChange, compared.ChangeState);
        }
    }
}
