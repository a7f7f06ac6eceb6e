/*
 * Runs the characteristic workflow through a ProgramUnderTest. Each fact creates a project, adds a
 * drawing to its single inspection plan version and takes IDataAnalyzer and ICharacteristicLogic
 * from the program. Texts given to Analyze at a point on the drawing become characteristics, and
 * assertions read them back by id through ICharacteristicLogic, so they check what was stored
 * rather than the object Analyze returned. The facts cover tolerances derived from dimension text,
 * editing, renumbering, deletion, duplication, class changes and reordering. Values flattens a
 * characteristic into class name, nominal value and both tolerances so that one tuple comparison
 * checks all four.
 */
using System.Collections.Generic;
using System.Linq;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.DataAnalyzer;
using Telvatec.Syretia.Logic.DataClasses;
using Telvatec.Syretia.Logic.Events;
using Telvatec.Syretia.Logic.ToleranceTableService.Contract;
using Xunit;

namespace Telvatec.Syretia.Tests
{
    public class CharacteristicTests
    {
        [Fact]
        public void TextsBecomeCharacteristicsThatAreEditedRenumberedAndDeleted()
        {
            // Each fact creates and disposes its own program, so no fact sees another's project or
            // drawings.
            using var program = new ProgramUnderTest();
            var drawing = program.AddDrawing(program.NewProject().InspectionPlanVersions.Single());
            var analyzer = program.Get<IDataAnalyzer>();
            var characteristics = program.Get<ICharacteristicLogic>();

            // The null last argument leaves the choice of class to the analyzer. The local Analyze
            // helper in the next fact passes a forced class in this place instead.
            var diameter = analyzer.Analyze("Ø12±0.1", new Point3D(10, 10, 0), drawing, null);
            var length = analyzer.Analyze("25", new Point3D(20, 10, 0), drawing, null);

            // Ø12±0.1 carries its own symmetric tolerance. The text 25 has no tolerance, so the
            // expected ±0.2 does not come from the text.
            Assert.Equal(("Diameter", "12", "+0.1", "-0.1"), Values(characteristics.Get(diameter.Id)));
            Assert.Equal(("Linear dimension", "25", "+0.2", "-0.2"), Values(characteristics.Get(length.Id)));

            length = characteristics.GetReadonly(drawing).Single(c => c.Id == length.Id);
            // The prefix, number and postfix are captured before the edit, with a null prefix or
            // postfix turned into an empty string, so UsedNumberExists can later be asked about
            // exactly this entry. Reading .Value shows the number is set.
            var oldNumber = new UsedNumberEntry(length.Prefix ?? "", length.CharacteristicNumber.Value, length.Postfix ?? "");
            length.NominalValue = "26";
            // CharacteristicNumber is nullable. ++ on a null would stay null, but the .Value read
            // above shows a number is present, so it becomes one higher.
            length.CharacteristicNumber++;
            characteristics.Update(length, true);
            Assert.Equal("26", characteristics.Get(length.Id).NominalValue);
            // The number typed in, the one the next stamp would have taken, is reserved in place of the old one.
            Assert.False(characteristics.UsedNumberExists(oldNumber));
            // A third characteristic analyzed after the edit must not take the number that length
            // now holds, which shows the typed number was reserved.
            var next = analyzer.Analyze("30", new Point3D(30, 10, 0), drawing, null);
            Assert.NotEqual(length.CharacteristicNumber, characteristics.Get(next.Id).CharacteristicNumber);

            // Renumbering continues from the stamp tool's next number, in list order.
            characteristics.Renumber(new[] { characteristics.Get(length.Id), characteristics.Get(diameter.Id) }, drawing, true);
            // Numbers are reread from storage by id, in the order length then diameter, which is
            // the order of the list given to Renumber.
            var numbers = new[] { length, diameter }.Select(c => characteristics.Get(c.Id).CharacteristicNumber).ToList();
            // Diameter was created first, so consecutive numbers in the order length, diameter
            // (for example 7 and 8) show that Renumber followed the list and not the order of
            // creation.
            Assert.Equal(numbers[0] + 1, numbers[1]);

            // Two of the three are deleted in one call. Afterwards only diameter is left on the
            // drawing, which shows both deletions happened and diameter was untouched.
            characteristics.Delete(new List<Characteristic> { characteristics.Get(length.Id), characteristics.Get(next.Id) }, drawing, false);
            Assert.Equal(diameter.Id, characteristics.Get(drawing).Single().Id);
        }

        [Fact]
        public void FitsUnknownFitsValuesOutsideTheTableAndPlainTextFollowTheirRules()
        {
            using var program = new ProgramUnderTest();
            var drawing = program.AddDrawing(program.NewProject().InspectionPlanVersions.Single());
            var analyzer = program.Get<IDataAnalyzer>();
            var characteristics = program.Get<ICharacteristicLogic>();
            // Analyzes the text at a fixed point and rereads the result by id. forcedClass is
            // matched against FriendlyName in the active project's classes. When nothing matches,
            // as expected for the null default, SingleOrDefault gives null and the analyzer picks
            // the class.
            Characteristic Analyze(string text, string forcedClass = null) => characteristics.Get(analyzer.Analyze(text, new Point3D(1, 1, 0), drawing,
                program.Get<IProjectLogic>().ActiveProject.CharacteristicClasses.SingleOrDefault(c => c.FriendlyName == forcedClass)).Id);

            var fit = Analyze("Ø12 h6");
            // The ISO fit h6 on Ø12 is kept in Fit and gives an upper tolerance of +0 and a lower
            // tolerance of -0.011.
            Assert.Equal(("h6", "+0", "-0.011"), (fit.Fit, fit.UpperTolerance, fit.LowerTolerance));
            var unknownFit = Analyze("Ø12X7");
            // X7 is not taken as a fit: Fit stays null, and the tolerance is the same ±0.2 as for
            // plain 25.
            Assert.Equal((null, "+0.2", "-0.2"), (unknownFit.Fit, unknownFit.UpperTolerance, unknownFit.LowerTolerance));
            var outside = Analyze("0.3");
            // 0.3 gets empty tolerances rather than ±0.2.
            Assert.Equal(("0.3", "", ""), (outside.NominalValue, outside.UpperTolerance, outside.LowerTolerance));
            var text = Analyze("abc");
            // Text that is not a number gets the information-text class and an empty nominal
            // value.
            Assert.Equal(("Information text", ""), (Values(text).Item1, text.NominalValue));

            // A class forced by the stamp tool, and datum references of a GD&T symbol.
            var sphere = Analyze("10 ±0.1", "SphericalDiameter");
            // A forced SphericalDiameter still keeps the ±0.1 from the text. A null
            // ConditionsString counts as empty here.
            Assert.Equal(("10", "+0.1", "-0.1", ""), (sphere.NominalValue, sphere.UpperTolerance, sphere.LowerTolerance, sphere.ConditionsString ?? ""));
            // The sign of a forced coordinate is kept in the nominal value.
            Assert.Equal("-5.5", Analyze("-5.5", "XCoordinate").NominalValue);
            var rounding = Analyze("5", "Roundness");
            // Roundness given only a value switches to the tolerance table and takes the project's
            // roundness table id.
            Assert.Equal((true, program.Get<IProjectLogic>().ActiveProject.RoundnessTable), (rounding.UseToleranceTable, rounding.ToleranceTableId));
            var position = Analyze("⌖⌀0.1 A B C");
            // The datum letters after the position symbol go into Reference and leave the
            // conditions empty.
            Assert.Equal(("A B C", ""), (position.Reference, position.ConditionsString ?? ""));

            // The angle table is looked up by the angle.
            var angle = Analyze("30°");
            var tables = program.Get<IToleranceTableService>();
            // The table settings are set on the fetched copy and saved with Update. The reread
            // shows the tolerances that Update stored.
            angle.UseToleranceTable = true;
            angle.ToleranceTableId = tables.GetTable("ISO 2768-1 Angular dimensions").Id;
            angle.ToleranceTableColumn = "m";
            characteristics.Update(angle, false);
            angle = characteristics.Get(angle.Id);
            // In column m of the angular table, 30° gets ±1°, and the degree sign stays in the
            // tolerance text.
            Assert.Equal(("+1°", "-1°"), (angle.UpperTolerance, angle.LowerTolerance));

            // A value below the table's first row, with min/max taken from the table.
            program.Get<ISettingsManager>().Settings.CharacteristicMinMax.Value = MinMaxOptionEnum.ToleranceTable;
            // With min/max taken from the table, the max suffix does not change the nominal value
            // 0.3.
            Assert.Equal("0.3", Analyze("0.3 max").NominalValue);
        }

        [Fact]
        public void ListMenuDuplicatesACharacteristicAndChangesItsClass()
        {
            using var program = new ProgramUnderTest();
            var project = program.NewProject();
            var drawing = program.AddDrawing(project.InspectionPlanVersions.Single());
            var characteristics = program.Get<ICharacteristicLogic>();
            var diameter = program.Get<IDataAnalyzer>().Analyze("Ø12±0.1", new Point3D(10, 10, 0), drawing, null);
            // Recording starts before Duplicate, so the single event asserted below shows that
            // UpdateClass raised one class event and Duplicate raised none.
            var classChanges = program.Record<CharacteristicUpdatedClassEvent>();

            characteristics.Duplicate(new[] { characteristics.Get(diameter.Id) }, drawing, DuplicateMethod.SourceDuplicate);
            // The copy is the only characteristic on the drawing whose id differs from the
            // original's.
            var copy = characteristics.Get(characteristics.Get(drawing).Single(c => c.Id != diameter.Id).Id);
            // SourceDuplicate keeps the number, adds the postfix .1 and points SourceId back at
            // the original.
            Assert.Equal((diameter.CharacteristicNumber, ".1", diameter.Id), (copy.CharacteristicNumber, copy.Postfix, copy.SourceId));
            Assert.Single(copy.Stamps);

            var radius = project.CharacteristicClasses.Single(c => c.FriendlyName == "Radius");
            characteristics.UpdateClass(copy, radius, true);
            Assert.Equal(radius.Id, characteristics.Get(copy.Id).ClassId);
            Assert.Equal(copy.Id, classChanges.Single().Characteristic.Id);
        }

        [Fact]
        public void MovingASelectedBlockAtEitherEndOfTheListKeepsItsOrder()
        {
            using var program = new ProgramUnderTest();
            var drawing = program.AddDrawing(program.NewProject().InspectionPlanVersions.Single());
            var analyzer = program.Get<IDataAnalyzer>();
            var characteristics = program.Get<ICharacteristicLogic>();
            // Three characteristics with nominals 10, 20 and 30, placed at x = 0, 10 and 20.
            var ids = new[] { "10", "20", "30" }.Select((text, i) => analyzer.Analyze(text, new Point3D(10 * i, 10, 0), drawing, null).Id).ToList();
            var list = ids.Select(characteristics.Get).ToList();

            // SortUp moves the first two, which are already at the top, and SortDown moves the
            // last two, which are already at the bottom. Neither move has room, so the list must
            // keep its original order.
            characteristics.SortUp(list, list.Take(2).ToList());
            characteristics.SortDown(list, list.Skip(1).ToList());

            Assert.Equal(ids, list.Select(c => c.Id));
        }

        /// <summary>
        /// The null-conditional chain gives a null name, rather than throwing, when the class or
        /// its localized properties are missing. Only the first localized name is used.
        /// </summary>
        private static (string, string, string, string) Values(Characteristic c) =>
            (c.Class?.LocalizedProperties?.FirstOrDefault()?.Name, c.NominalValue, c.UpperTolerance, c.LowerTolerance);
    }
}
