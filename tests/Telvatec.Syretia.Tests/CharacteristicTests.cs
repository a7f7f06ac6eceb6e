using System.Collections.Generic;
using System.Linq;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.DataAnalyzer;
using Xunit;

namespace Telvatec.Syretia.Tests
{
    public class CharacteristicTests
    {
        [Fact]
        public void TextsBecomeCharacteristicsThatAreEditedRenumberedAndDeleted()
        {
            using var program = new ProgramUnderTest();
            var projects = program.Get<IProjectLogic>();
            var drawing = program.AddDrawing(program.NewProject().InspectionPlanVersions.Single());
            var analyzer = program.Get<IDataAnalyzer>();
            var characteristics = program.Get<ICharacteristicLogic>();

            var diameter = analyzer.Analyze("Ø12±0.1", new Point3D(10, 10, 0), drawing, null);
            var length = analyzer.Analyze("25", new Point3D(20, 10, 0), drawing, null);

            Assert.Equal(("Diameter", "12", "+0.1", "-0.1"), Values(characteristics.Get(diameter.Id)));
            Assert.Equal(("Linear dimension", "25", "+0.2", "-0.2"), Values(characteristics.Get(length.Id)));

            projects.Save(projects.ActiveProject, program.PathOf("Pump.icpx"));
            projects.Close();
            drawing = projects.Open(program.PathOf("Pump.icpx")).InspectionPlanVersions.Single().DocumentVersions.Single();
            length = characteristics.GetReadonly(drawing).Single(c => c.Id == length.Id);
            length.NominalValue = "26";
            characteristics.Update(length, true);
            Assert.Equal("26", characteristics.Get(length.Id).NominalValue);

            characteristics.Renumber(new[] { characteristics.Get(length.Id), characteristics.Get(diameter.Id) }, drawing, true);
            Assert.Equal(new int?[] { 2, 1 }, new[] { diameter, length }.Select(c => characteristics.Get(c.Id).CharacteristicNumber));

            characteristics.Delete(new List<Characteristic> { characteristics.Get(length.Id) }, drawing, false);
            Assert.Equal(diameter.Id, characteristics.Get(drawing).Single().Id);
        }

        [Fact]
        public void FitsUnknownFitsValuesOutsideTheTableAndPlainTextFollowTheirRules()
        {
            using var program = new ProgramUnderTest();
            var drawing = program.AddDrawing(program.NewProject().InspectionPlanVersions.Single());
            var analyzer = program.Get<IDataAnalyzer>();
            var characteristics = program.Get<ICharacteristicLogic>();
            Characteristic Analyze(string text) => characteristics.Get(analyzer.Analyze(text, new Point3D(1, 1, 0), drawing, null).Id);

            var fit = Analyze("Ø12 h6");
            Assert.Equal(("h6", "+0", "-0.011"), (fit.Fit, fit.UpperTolerance, fit.LowerTolerance));
            var unknownFit = Analyze("Ø12X7");
            Assert.Equal((null, "+0.2", "-0.2"), (unknownFit.Fit, unknownFit.UpperTolerance, unknownFit.LowerTolerance));
            var outside = Analyze("0.3");
            Assert.Equal(("0.3", "", ""), (outside.NominalValue, outside.UpperTolerance, outside.LowerTolerance));
            var text = Analyze("abc");
            Assert.Equal(("Information text", ""), (Values(text).Item1, text.NominalValue));
        }

        private static (string, string, string, string) Values(Characteristic c) =>
            (c.Class?.LocalizedProperties?.FirstOrDefault()?.Name, c.NominalValue, c.UpperTolerance, c.LowerTolerance);
    }
}
