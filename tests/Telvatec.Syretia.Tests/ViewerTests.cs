/*
 * Checks that the viewer's ProjectViewModel reads a file the program saved. It must find one plan
 * version, document, characteristic and stamp with the same ids, build the label for an English
 * culture, and give the tag colour as a string.
 */
using System.Globalization;
using System.Linq;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.DataAnalyzer;
using Telvatec.Syretia.Viewer.ViewModels;
using Xunit;

namespace Telvatec.Syretia.Tests
{
    public class ViewerTests
    {
        [Fact]
        public void TheViewerReadsAProjectThatTheProgramSaved()
        {
            using var program = new ProgramUnderTest();
            var projects = program.Get<IProjectLogic>();
            var planVersion = program.NewProject().InspectionPlanVersions.Single();
            var drawing = program.AddDrawing(planVersion);
            var diameter = program.Get<IDataAnalyzer>().Analyze("Ø12±0.1", new Point3D(10, 10, 0), drawing, null);
            var stamp = program.Get<ICharacteristicLogic>().Get(diameter.Id).Stamps.Single();
            projects.Save(projects.ActiveProject, program.PathOf("Pump.icpx"));

            // As the viewer control opens a file once the licence is granted.
            var viewer = new ProjectViewModel();
            viewer.Open(program.PathOf("Pump.icpx"), true, new CultureInfo("en"));

            var read = Assert.Single(viewer.Project.InspectionPlanVersions);
            var document = Assert.Single(read.Documents);
            var characteristic = Assert.Single(document.Characteristics);
            Assert.Equal((planVersion.Id, drawing.Id, diameter.Id, stamp.Id), (read.Id, document.Id, characteristic.Id, characteristic.Stamp.Id));
            // The Ø in the dimension text comes out as ⌀ after the word Diameter in the English
            // label.
            Assert.Equal("Diameter ⌀ 12", characteristic.Label);
            // The colour string is in #AARRGGBB form, and the single tag is expected to be fully
            // opaque red.
            Assert.Equal("#FFFF0000", Assert.Single(viewer.Project.CharacteristicTags).ColorString);
            // The viewer is closed before the program is disposed and its folder is deleted.
            viewer.Close();
        }
    }
}
