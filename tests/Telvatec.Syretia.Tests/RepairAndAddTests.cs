/*
 * Tests that a project is repaired when it is opened, and that master data and tags are added
 * through the program's logic classes end to end. The repair test writes faulty data straight into
 * the database through DatabaseContextProxy and into the drawing through the CAD commands. It then
 * saves, closes and reopens the project to see the program set that data right. The other two
 * tests add categories, stamp templates and tags with ids chosen by the caller and read them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.DataAnalyzer;
using Xunit;

namespace Telvatec.Syretia.Tests
{
    public class RepairAndAddTests
    {
        [Fact]
        public void LegacyCopyAndAWrongCharacteristicIdInTheDrawingAreRepairedWhenTheProjectIsOpened()
        {
            using var program = new ProgramUnderTest();
            var projects = program.Get<IProjectLogic>();
            var drawing = program.AddDrawing(program.NewProject().InspectionPlanVersions.Single());
            var analyzer = program.Get<IDataAnalyzer>();
            // The same dimension text is analyzed at two points on the drawing: the first result
            // acts as the source, and the second is turned into a legacy copy of it.
            var source = analyzer.Analyze("Ø12±0.1", new Point3D(10, 10, 0), drawing, null);
            var copy = analyzer.Analyze("Ø12±0.1", new Point3D(30, 10, 0), drawing, null);
            var proxy = program.Get<DatabaseContextProxy>();
            proxy.ExecuteDbOperation(context =>
            {
                // An optional copy of the source from an older version of the program: no compare source on it or its stamp.
                var legacy = context.Characteristics.Single(c => c.Id == copy.Id);
                // SourceId points at the source and carries the CustomSource and Optional flags
                // while the compare source fields stay unset, which is the shape the repair on
                // opening must complete.
                legacy.SourceId = source.Id;
                legacy.SourceType = CharacteristicSourceTypeFlag.CustomSource | CharacteristicSourceTypeFlag.Optional;
                context.SaveChanges();
            });
            // The source's drawing entity is found through its reference row, whose Handle ties
            // the database row to the CAD drawing.
            var handle = proxy.ExecuteDbFunc(context => context.ReferencedCadCharacteristics.Single(r => r.CharacteristicId == source.Id).Handle);
            // Writing a new random Guid onto that handle leaves the drawing with a characteristic
            // id that matches no characteristic.
            program.Get<ICadCommandsScoper>().Get(drawing).ModifyCadCharacteristics(new[] { new CadCharacteristic { Handle = handle, Guid = Guid.NewGuid() } });
            projects.Save(projects.ActiveProject, program.PathOf("Pump.icpx"));
            projects.Close();

            // Reopening runs the repair, and the drawing is taken from the reopened project
            // because the earlier object belongs to the closed one.
            drawing = projects.Open(program.PathOf("Pump.icpx")).InspectionPlanVersions.Single().DocumentVersions.Single();

            // AsNoTracking reads the rows as stored rather than entities the context may still
            // hold from before.
            var (repaired, sourceStamp) = proxy.ExecuteDbFunc(context => (
                context.Characteristics.Include(c => c.Stamps).AsNoTracking().Single(c => c.Id == copy.Id),
                context.Stamps.AsNoTracking().Single(s => s.CharacteristicId == source.Id)));
            // The copy's stamp must now point at the source's stamp, and both compare source ids
            // of the copy must point at the source.
            Assert.Equal(sourceStamp.Id, repaired.Stamps.Single().CompareSourceId);
            Assert.Equal((source.Id, source.Id), (repaired.CompareSourceId, repaired.DirectCompareSourceId));
            // The handle's Guid is expected to be set back to the source's id, so the drawing and
            // the database agree again.
            Assert.Equal(source.Id, program.Get<ICadCommandsScoper>().Get(drawing).GetCadCharacteristics().Single(c => c.Handle == handle).Guid);
        }

        [Fact]
        public void CategoryAndStampTemplateThatComeWithTheirIdsAreAdded()
        {
            using var program = new ProgramUnderTest();
            var project = program.NewProject();
            var categories = program.Get<ISpecialCategoryLogic>();
            var templates = program.Get<IStampTemplateLogic>();
            // The ids are set by the caller before Add, and the assertions below check that Add
            // keeps them.
            var template = new StampTemplate { Id = Guid.NewGuid(), Radius = 3, LocalizedProperties = new List<LocalizedStampTemplate>() };
            var category = new SpecialCategory { Id = Guid.NewGuid(), FriendlyName = "Safety", LocalizedProperties = new List<LocalizedSpecialCategory>() };

            Assert.True(templates.Add(template, project.Id));
            // The category refers to the template, so the template is added first; GetList is
            // expected to fill in the category's StampTemplate.
            category.StampTemplateId = template.Id;
            categories.Add(category, project.Id);

            Assert.Contains(templates.Get(project.Id), t => t.Id == template.Id && t.Radius == 3);
            Assert.Contains(categories.GetList(project.Id), c => c.Id == category.Id && c.StampTemplate.Id == template.Id);
        }

        [Fact]
        public void TagIsPutOnACharacteristicAndTakenOffAgain()
        {
            using var program = new ProgramUnderTest();
            var project = program.NewProject();
            var drawing = program.AddDrawing(project.InspectionPlanVersions.Single());
            var characteristics = new List<Characteristic> { program.Get<IDataAnalyzer>().Analyze("25", new Point3D(20, 10, 0), drawing, null) };
            var tags = program.Get<ICharacteristicTagLogic>();
            var tag = new CharacteristicTag { Id = Guid.NewGuid(), FriendlyName = "Safety", LocalizedProperties = new List<LocalizedCharacteristicTag>() };
            // The tag is first added to the project and then to the characteristic. GetUsed still
            // lists it only while a characteristic carries it, as the empty result after
            // RemoveAllTags shows.
            tags.Add(tag, project, false);
            tags.Add(tag, characteristics);
            Assert.Equal(tag.Id, Assert.Single(tags.GetUsed(project)).Id);

            tags.RemoveAllTags(characteristics);

            Assert.Empty(tags.GetUsed(project));
        }
    }
}
