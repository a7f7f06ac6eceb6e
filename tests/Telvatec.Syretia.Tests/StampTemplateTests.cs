/*
 * Tests of stamp templates and drawing annotations through IStampTemplateLogic and
 * IDocumentVersionLogic. Templates are added, edited on the copy read back, and checked again,
 * including that an added template is linked to the drawing already in the plan version. Rejected
 * writes must neither store anything nor publish StampTemplateUpdatedEvent. Annotations are added,
 * changed, saved with the project, reopened and deleted, while a template annotation only takes
 * and drops an image path.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.Events;
using Xunit;

namespace Telvatec.Syretia.Tests
{
    public class StampTemplateTests
    {
        [Fact]
        public void StampTemplateIsAddedAndUpdatedAndReachesTheDrawing()
        {
            using var program = new ProgramUnderTest();
            var project = program.NewProject();
            var drawing = program.AddDrawing(project.InspectionPlanVersions.Single());
            var templates = program.Get<IStampTemplateLogic>();

            // The lookups below find the template by the Id it holds after Add.
            var template = new StampTemplate { Radius = 3, LocalizedProperties = new List<LocalizedStampTemplate> { new LocalizedStampTemplate { LanguageCode = "en", Name = "Round" } } };
            Assert.True(templates.Add(template, project.Id));
            var edited = templates.Get(project.Id).Single(t => t.Id == template.Id);
            edited.Radius = 4;
            edited.Color = Colors.Red;
            // Update is called on the copy read back from Get, not on the object that was passed
            // to Add.
            Assert.True(templates.Update(edited));

            var stored = templates.Get(project.Id).Single(t => t.Id == template.Id);
            Assert.Equal((4d, Colors.Red), (stored.Radius, stored.Color));
            // The ReferencedCadStampTemplates row links the template to the drawing's id, so
            // adding a template to a project also reaches a drawing already in it.
            Assert.True(program.Get<DatabaseContextProxy>().ExecuteDbFunc(c => c.ReferencedCadStampTemplates.Any(r => r.StampTemplateId == template.Id && r.VersionId == drawing.Id)));
        }

        [Fact]
        public void TemplateWithoutProjectOrUnknownTemplateIsNotWritten()
        {
            using var program = new ProgramUnderTest();
            var project = program.NewProject();
            var templates = program.Get<IStampTemplateLogic>();
            // Record subscribes from this point on, so only events raised by the two calls below
            // are caught.
            var events = program.Record<StampTemplateUpdatedEvent>();

            // An empty project id makes Add return false.
            Assert.False(templates.Add(new StampTemplate(), System.Guid.Empty));
            // A new Guid matches no stored template, so Update returns false and Radius 9 must not
            // appear.
            Assert.False(templates.Update(new StampTemplate { Id = System.Guid.NewGuid(), Radius = 9 }));

            Assert.DoesNotContain(templates.Get(project.Id), t => t.Radius == 9);
            // Neither rejected write may publish an update event.
            Assert.Empty(events);
        }

        [Fact]
        public void AnnotationIsStoredWithItsDrawingChangedAndDeleted()
        {
            using var program = new ProgramUnderTest();
            var drawing = program.AddDrawing(program.NewProject().InspectionPlanVersions.Single());
            var drawings = program.Get<IDocumentVersionLogic>();
            var projects = program.Get<IProjectLogic>();

            var annotation = new DocumentAnnotation { Name = "Note", Text = "Old", DocumentVersion = drawing, X = 5, Y = 6 };
            drawings.AddAnnotation(annotation);
            // AddAnnotation sets a Handle on the object it is given, and the saved annotation must
            // keep that handle after reopening.
            Assert.False(string.IsNullOrEmpty(annotation.Handle));
            // The tool changes the copy it reads back, as the panel does.
            var placed = drawings.GetAnnotations(drawing).Single();
            placed.Text = "New";
            drawings.UpdateAnnotation(placed);
            projects.Save(projects.ActiveProject, program.PathOf("Pump.icpx"));
            projects.Close();
            drawing = projects.Open(program.PathOf("Pump.icpx")).InspectionPlanVersions.Single().DocumentVersions.Single();

            var stored = drawings.GetAnnotations(drawing).Single();
            Assert.Equal(("Note", "New", annotation.Handle), (stored.Name, stored.Text, stored.Handle));
            drawings.DeleteAnnotation(stored);
            Assert.Empty(drawings.GetAnnotations(drawing));

            // An annotation template has no drawing: it keeps its image path only.
            var template = new DocumentAnnotation();
            System.IO.File.WriteAllBytes(program.PathOf("logo.png"), new byte[] { 0x89, 0x50, 0x4E, 0x47 });
            // The image file is written first; the path given is kept as OriginalImagePath, and
            // DeleteAnnotationImage sets it back to null.
            drawings.UpdateAnnotationImage(template, program.PathOf("logo.png"));
            Assert.Equal(program.PathOf("logo.png"), template.OriginalImagePath);
            drawings.DeleteAnnotationImage(template);
            Assert.Null(template.OriginalImagePath);
        }
    }
}
