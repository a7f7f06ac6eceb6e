/*
 * Keeps the database, the CAD documents, the caller's object graph and the event listeners in step
 * whenever a drawing or an annotation is added, changed or removed. Every public Add of a file
 * funnels into the private Add. It fills the missing names, title and hash, inserts the document
 * version with its binaries, loads the file into the CAD document handed out by the scoper, syncs
 * the stamp templates and saves. Annotation images live twice: once as a DocumentBinary of the
 * document version and once as a file in its temp folder. Events are published only after the
 * matching database work has run, so listeners can read the saved state.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Data.DatabaseContext;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.DataClasses;
using Telvatec.Syretia.Logic.Events;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Telvatec.Syretia.Logic
{
    /// <summary>
    /// Adds drawings to inspection plan versions and removes them again. A drawing is loaded into
    /// its CAD document and stored in the project as DWG binary, together with the files beside it
    /// when asked; annotation images are stored as binaries of their document version too.
    /// </summary>
    public class DocumentVersionLogic : IDocumentVersionLogic
    {
        /// <summary>
        /// Hands out the ICadCommands of a document version; Delete drops the entry of a removed
        /// drawing.
        /// </summary>
        private readonly ICadCommandsScoper _cadCommandsScoper;
        /// <summary>
        /// All database access runs through this proxy, which passes a fresh context into each
        /// lambda; the Try variant returns the lambda's bool.
        /// </summary>
        private readonly DatabaseContextProxy _databaseContextProxy;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogging _logger;
        /// <summary>
        /// Used only to locate the temp folder of a document version.
        /// </summary>
        private readonly ISettingsManager _settingsManager;

        /// <summary>
        /// Every dependency is required; a null one throws ArgumentNullException at construction.
        /// </summary>
        public DocumentVersionLogic(ILogging logger, IEventAggregator eventAggregator, DatabaseContextProxy databaseContextProxy,
            ICadCommandsScoper cadCommandsScoper, ISettingsManager settingsManager)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            _databaseContextProxy = databaseContextProxy ?? throw new ArgumentNullException(nameof(databaseContextProxy));
            _cadCommandsScoper = cadCommandsScoper ?? throw new ArgumentNullException(nameof(cadCommandsScoper));
            _settingsManager = settingsManager ?? throw new ArgumentNullException(nameof(settingsManager));
        }

        /// <summary>
        /// Loads with the after-load macro enabled and returns filePath unchanged.
        /// </summary>
        public string Add(DocumentVersion documentVersion, InspectionPlanVersion planVersion, string filePath, string baseFilePath,
            bool includeFilesInDirectory)
        {
            return Add(documentVersion, planVersion, filePath, baseFilePath, includeFilesInDirectory, true);
        }

        public void Add(ICollection<DocumentVersionDescriptor> documentVersions, InspectionPlanVersion planVersion, bool runAfterLoadMacro = true)
        {
            _logger.Trace();
            // A null collection throws, while null entries inside it are skipped by the Where
            // below.
            if (documentVersions == null) throw new ArgumentNullException(nameof(documentVersions));

            foreach (DocumentVersionDescriptor descriptor in documentVersions.Where(d => d != null))
            {
                string fileName = Path.GetFileName(descriptor.FilePath);
                // A descriptor without a document version gets one named after the result file.
                // The private Add keeps that name rather than the base file's, because it only
                // fills an empty OriginalFileName.
                DocumentVersion documentVersion = descriptor.DocumentVersion ?? new DocumentVersion { OriginalFileName = fileName };
                // Written back, so after the call the caller can read each created document
                // version from its descriptor.
                descriptor.DocumentVersion = documentVersion;
                // Descriptors never take the neighbouring files along; includeFilesInDirectory is
                // always false here.
                Add(documentVersion, planVersion, descriptor.FilePath, descriptor.BaseFilePath, false, runAfterLoadMacro);
            }
        }

        /// <summary>
        /// Stores the document version without any file: no binary, no CAD load, no hash.
        /// </summary>
        public void Add(DocumentVersion documentVersion, InspectionPlanVersion planVersion)
        {
            Insert(documentVersion, planVersion);
            _eventAggregator.PublishEvent(new DocumentVersionAddedEvent(documentVersion));
        }

        public void Delete(DocumentVersion documentVersion)
        {
            if (documentVersion == null) throw new ArgumentNullException(nameof(documentVersion));
            _logger.Info($"Delete DocumentVersion {documentVersion.Title}");

            bool deleted = _databaseContextProxy.TryExecuteDbOperation(context =>
            {
                // The stored row is looked up by id, so the caller's instance may be detached or
                // stale.
                DocumentVersion dbDocumentVersion = context.DocumentVersions.FirstOrDefault(d => d.Id == documentVersion.Id);
                // An unknown id makes the call a no-op: no event is published and the scoper keeps
                // its entry.
                if (dbDocumentVersion == null) return false;

                // The characteristics placed only in this document go with it; their stamps, tags
                // and CAD references follow by cascade, as do the binaries, annotations and CAD
                // references of the document version. The file restricts the delete of CAD
                // references and stamps, so they are loaded for the context to delete them first.
                List<Characteristic> characteristics = context.Characteristics
                    .Include(c => c.ReferencedCadCharacteristics)
                    .Include(c => c.Stamps).ThenInclude(s => s.ReferencedCadStamps)
                    .Where(c => c.ReferencedCadCharacteristics.Any(r => r.VersionId == documentVersion.Id)
                                && c.ReferencedCadCharacteristics.All(r => r.VersionId == documentVersion.Id))
                    .ToList();
                // Characteristics with no CAD reference at all fail the Any test and are kept.
                // Only those referenced solely from this version are removed, in the same
                // SaveChanges as the version.
                context.Characteristics.RemoveRange(characteristics);
                context.DocumentVersions.Remove(dbDocumentVersion);
                context.SaveChanges();
                return true;
            });

            if (!deleted) return;

            // Mirrors Insert, so the caller's plan version no longer lists the deleted document.
            documentVersion.InspectionPlanVersion?.DocumentVersions?.Remove(documentVersion);
            _eventAggregator.PublishEvent(new DocumentVersionDeletedEvent(documentVersion));
            // The drawing is gone, so its commands no longer follow the project's changes.
            _cadCommandsScoper.Remove(documentVersion);
        }

        public IEnumerable<DocumentVersion> Get(InspectionPlanVersion planVersion)
        {
            _logger.Trace();
            // A null plan version yields an empty list rather than an exception.
            if (planVersion == null) return new List<DocumentVersion>();

            // The first ToList runs the query; the natural-order sort is .NET code and so runs in
            // memory afterwards. The entities are untracked and detached from any context.
            return _databaseContextProxy.ExecuteDbFunc(context => context.DocumentVersions.AsNoTracking()
                    .Where(d => d.InspectionPlanVersionId == planVersion.Id)
                    .ToList()
                    .OrderBy(d => d.Title, NaturalOrderComparer.Instance)
                    .ToList());
        }

        public IEnumerable<DocumentVersion> Get(Project project)
        {
            _logger.Trace();
            if (project == null) return new List<DocumentVersion>();

            // Filters through the plan version navigation, so all documents of every plan version
            // of the project are returned.
            return _databaseContextProxy.ExecuteDbFunc(context => context.DocumentVersions.AsNoTracking()
                    .Where(d => d.InspectionPlanVersion.ProjectId == project.Id)
                    .ToList()
                    .OrderBy(d => d.Title, NaturalOrderComparer.Instance)
                    .ToList());
        }

        public string GetTitle(InspectionPlanVersion planVersion, string documentTitle)
        {
            // A title that is already used in the plan version gets the next free number, e.g.
            // "part.dxf (2)".
            List<string> titles = Get(planVersion).Select(d => d.Title).ToList();
            string title = documentTitle;
            // Titles are compared with the list's case-sensitive equality. With "a.dxf" and "a.dxf
            // (2)" taken, i = 2 is taken too, and the loop stops at "a.dxf (3)".
            for (int i = 2; titles.Contains(title); i++)
            {
                title = $"{documentTitle} ({i})";
            }

            return title;
        }

        public List<DocumentAnnotation> GetAnnotations(DocumentVersion document)
        {
            // A null document yields an empty list; otherwise the annotations come sorted by name.
            if (document == null) return new List<DocumentAnnotation>();

            List<DocumentAnnotation> annotations = _databaseContextProxy.ExecuteDbFunc(context => context.DocumentAnnotations.AsNoTracking()
                .Where(a => a.DocumentVersionId == document.Id)
                .ToList());
            SortAnnotations(annotations);
            return annotations;
        }

        public void AddAnnotation(DocumentAnnotation annotation, string originalImagePath = null)
        {
            if (annotation == null) throw new ArgumentNullException(nameof(annotation));
            _logger.Info($"Add annotation {annotation.Name}");

            // Only a missing id is generated, so a caller-supplied id is kept and must be unique.
            if (annotation.Id == Guid.Empty) annotation.Id = Guid.NewGuid();
            // The foreign key is taken from the navigation when there is one. The navigation is
            // then cleared so that adding the annotation does not add or attach the document
            // version it points to.
            annotation.DocumentVersionId = annotation.DocumentVersion?.Id ?? annotation.DocumentVersionId;
            annotation.DocumentVersion = null;
            _databaseContextProxy.ExecuteDbOperation(context =>
            {
                context.DocumentAnnotations.Add(annotation);
                context.SaveChanges();
            });

            // The image is stored after the annotation row is saved, using the DocumentVersionId
            // just set.
            if (!string.IsNullOrEmpty(originalImagePath))
            {
                StoreImage(annotation, originalImagePath);
            }

            _eventAggregator.PublishEvent(new AnnotationsAddedEvent(annotation));
        }

        public void DeleteAnnotation(DocumentAnnotation annotation)
        {
            if (annotation == null) throw new ArgumentNullException(nameof(annotation));
            _logger.Info($"Delete annotation {annotation.Name}");

            // The image goes first and independently of the row lookup below. If the row is
            // already gone, the binary and the temp file are still removed and the event is still
            // published.
            RemoveImage(annotation);
            _databaseContextProxy.ExecuteDbOperation(context =>
            {
                DocumentAnnotation dbAnnotation = context.DocumentAnnotations.FirstOrDefault(a => a.Id == annotation.Id);
                if (dbAnnotation == null) return;

                context.DocumentAnnotations.Remove(dbAnnotation);
                context.SaveChanges();
            });

            _eventAggregator.PublishEvent(new AnnotationsDeletedEvent(annotation));
        }

        public void DeleteAnnotationImage(DocumentAnnotation annotation)
        {
            if (annotation == null) throw new ArgumentNullException(nameof(annotation));

            // A template has no drawing to store an image in; it keeps the image path only.
            if (annotation.DocumentVersionId != Guid.Empty) RemoveImage(annotation);
            // The path is always cleared in memory. For a template, whose DocumentVersionId is
            // empty, nothing else happens.
            annotation.OriginalImagePath = null;
            if (annotation.DocumentVersionId != Guid.Empty) UpdateAnnotation(annotation);
        }

        public void UpdateAnnotationImage(DocumentAnnotation annotation, string filePath)
        {
            if (annotation == null) throw new ArgumentNullException(nameof(annotation));

            // A template has no document version to hold a binary, so only the path changes and no
            // event is published.
            if (annotation.DocumentVersionId == Guid.Empty)
            {
                annotation.OriginalImagePath = filePath;
                return;
            }

            // RemoveImage runs while the annotation still holds its old image path, before
            // StoreImage overwrites OriginalImagePath.
            RemoveImage(annotation);
            StoreImage(annotation, filePath);
            UpdateAnnotation(annotation);
        }

        public void UpdateAnnotation(DocumentAnnotation annotation)
        {
            if (annotation == null) throw new ArgumentNullException(nameof(annotation));
            _logger.Trace();

            bool updated = _databaseContextProxy.TryExecuteDbOperation(context =>
            {
                DocumentAnnotation dbAnnotation = context.DocumentAnnotations.FirstOrDefault(a => a.Id == annotation.Id);
                if (dbAnnotation == null) return false;

                // The stored annotation takes every value of the given one; the document version
                // stays the same.
                Guid documentVersionId = dbAnnotation.DocumentVersionId;
                // SetValues copies the given object's property values onto the tracked row by
                // matching names, so any unset value on the caller's object overwrites the stored
                // one.
                context.Entry(dbAnnotation).CurrentValues.SetValues(annotation);
                // Restores the foreign key overwritten by SetValues, so an annotation can never be
                // moved to another document version through this method.
                dbAnnotation.DocumentVersionId = documentVersionId;
                context.SaveChanges();
                return true;
            });

            // No event when the row did not exist.
            if (updated)
            {
                _eventAggregator.PublishEvent(new AnnotationsModifiedEvent(new List<DocumentAnnotation> { annotation }));
            }
        }

        public void SortAnnotations(IList<DocumentAnnotation> annotations)
        {
            // A null list is ignored.
            if (annotations == null) return;

            // Natural order of the names, so "Note 2" comes before "Note 10".
            List<DocumentAnnotation> sorted = annotations.OrderBy(a => a.Name ?? string.Empty, NaturalOrderComparer.Instance).ToList();
            // Writes back by index into the same list, so callers holding that list see the new
            // order; any IList with a writable indexer works.
            for (int i = 0; i < sorted.Count; i++)
            {
                annotations[i] = sorted[i];
            }
        }

        public void TransferAnnotations(DocumentVersion sourceDocumentVersion, DocumentVersion targetDocumentVersion)
        {
            if (sourceDocumentVersion == null) throw new ArgumentNullException(nameof(sourceDocumentVersion));
            if (targetDocumentVersion == null) throw new ArgumentNullException(nameof(targetDocumentVersion));
            _logger.Info($"Transfer annotations from {sourceDocumentVersion.Title} to {targetDocumentVersion.Title}");

            var copies = new List<DocumentAnnotation>();
            // Source annotations arrive sorted by name, so the copies keep that order.
            foreach (DocumentAnnotation annotation in GetAnnotations(sourceDocumentVersion))
            {
                // Each copy gets a new id and the target's foreign key, with the navigation
                // cleared so the target version is not inserted again.
                DocumentAnnotation copy = annotation.Clone();
                copy.Id = Guid.NewGuid();
                copy.DocumentVersionId = targetDocumentVersion.Id;
                copy.DocumentVersion = null;
                copies.Add(copy);

                // Each copy is saved in its own context and SaveChanges, one after another.
                _databaseContextProxy.ExecuteDbOperation(context =>
                {
                    context.DocumentAnnotations.Add(copy);
                    // The image goes along under the name of the copy.
                    DocumentBinary image = context.DocumentBinaries.AsNoTracking().FirstOrDefault(b =>
                        b.DocumentVersionId == sourceDocumentVersion.Id && b.FileName == annotation.EffectiveImageFileName);
                    if (image != null)
                    {
                        // The new binary points at the same byte array as the source binary rather
                        // than a copy.
                        context.DocumentBinaries.Add(new DocumentBinary
                        {
                            Id = Guid.NewGuid(),
                            DocumentVersionId = targetDocumentVersion.Id,
                            FileName = copy.EffectiveImageFileName,
                            Binary = image.Binary
                        });
                        // The temp file is written before SaveChanges. If saving fails, the file
                        // stays on disk without a stored binary.
                        WriteToTempDirectory(targetDocumentVersion.Id, copy.EffectiveImageFileName, image.Binary);
                    }

                    context.SaveChanges();
                });
            }

            // One event carries all copies; a source without annotations publishes nothing.
            if (copies.Any())
            {
                _eventAggregator.PublishEvent(new AnnotationsAddedEvent(copies.ToArray()));
            }
        }

        /// <summary>
        /// Stores the document version with the drawing of filePath: the document version and an
        /// empty DWG binary are written to the database, the file is loaded into the CAD document
        /// of the document version and the CAD document is saved into the binary. Returns the
        /// path of the loaded drawing.
        /// </summary>
        private string Add(DocumentVersion documentVersion, InspectionPlanVersion planVersion, string filePath, string baseFilePath,
            bool includeFilesInDirectory, bool runAfterLoadMacro)
        {
            if (documentVersion == null) throw new ArgumentNullException(nameof(documentVersion));
            if (planVersion == null) throw new ArgumentNullException(nameof(planVersion));
            // File.Exists returns false for null, so a null path throws ArgumentException here
            // too.
            if (!File.Exists(filePath)) throw new ArgumentException("File does not exist: " + filePath, nameof(filePath));

            _logger.Info($"Add DocumentVersion {filePath} to InspectionPlanVersion {planVersion.Title} ({planVersion.Version})");

            // When a base file exists, for example the PDF a DXF was converted from, its name and
            // hash describe the document. A null or missing base falls back to the loaded file.
            string originalFilePath = File.Exists(baseFilePath) ? baseFilePath : filePath;
            // Id, OriginalFileName and Title are filled only when empty, so values set by the
            // caller are kept.
            if (documentVersion.Id == Guid.Empty) documentVersion.Id = Guid.NewGuid();
            if (string.IsNullOrEmpty(documentVersion.OriginalFileName)) documentVersion.OriginalFileName = Path.GetFileName(originalFilePath);
            // GetTitle queries the database, so the title is made unique among the documents
            // already stored in this plan version.
            if (string.IsNullOrEmpty(documentVersion.Title)) documentVersion.Title = GetTitle(planVersion, documentVersion.OriginalFileName);
            // The hash is taken from the original file, not from the converted one that is loaded.
            documentVersion.OriginalHash = GetHash(originalFilePath);
            // CadCommands.Save writes the drawing under this name into the loadable binary.
            documentVersion.InternalFileName = Path.GetFileNameWithoutExtension(documentVersion.OriginalFileName) + ".dwg";

            // The loadable binary starts empty; Save fills it with the drawing once the file is
            // loaded.
            var binaries = new List<DocumentBinary>
            {
                new DocumentBinary { Id = Guid.NewGuid(), FileName = documentVersion.InternalFileName, Binary = new byte[0], IsLoadable = true }
            };
            if (includeFilesInDirectory)
            {
                // The files beside the drawing, e.g. the images it references, are stored so that
                // they are written next to it again when the document is opened.
                string directory = Path.GetDirectoryName(Path.GetFullPath(filePath));
                // Only the top level of the folder is read, and every file in it is loaded whole
                // into memory.
                foreach (string file in Directory.GetFiles(directory))
                {
                    string name = Path.GetFileName(file);
                    // Skips the loaded file itself by case-insensitive full path, and any file
                    // whose name clashes with the internal DWG name.
                    if (string.Equals(Path.GetFullPath(file), Path.GetFullPath(filePath), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(name, documentVersion.InternalFileName, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    binaries.Add(new DocumentBinary { Id = Guid.NewGuid(), FileName = name, Binary = File.ReadAllBytes(file), IsLoadable = false });
                }
            }

            documentVersion.DocumentBinaries = binaries;
            // Saves the document version together with the binaries attached to it, and adds it to
            // the caller's plan version.
            Insert(documentVersion, planVersion);

            // The CAD document is fetched only after Insert, so the document version already
            // exists in the database when its commands start.
            ICadCommands cadCommands = _cadCommandsScoper.Get(documentVersion);
            // The PDF flag comes from the original file, because the loaded file may already be a
            // conversion.
            bool wasPdf = string.Equals(Path.GetExtension(originalFilePath), ".pdf", StringComparison.OrdinalIgnoreCase);
            cadCommands.LoadFile(filePath, runAfterLoadMacro, wasPdf);
            // The project's stamp templates go into the new drawing, as Open writes them into an
            // opened one, so its stamps find their template.
            cadCommands.SyncStampTemplatesDbToDwg();
            cadCommands.Save();

            // Published only after the CAD save, so listeners find the loadable binary already
            // filled.
            _eventAggregator.PublishEvent(new DocumentVersionAddedEvent(documentVersion));
            // Returns the loaded path, not the stored internal DWG name.
            return filePath;
        }

        private void Insert(DocumentVersion documentVersion, InspectionPlanVersion planVersion)
        {
            if (documentVersion == null) throw new ArgumentNullException(nameof(documentVersion));
            if (planVersion == null) throw new ArgumentNullException(nameof(planVersion));

            // The plan version is linked by foreign key only, with the navigation cleared so EF
            // does not try to insert it again.
            documentVersion.InspectionPlanVersionId = planVersion.Id;
            documentVersion.InspectionPlanVersion = null;
            _databaseContextProxy.ExecuteDbOperation(context =>
            {
                context.DocumentVersions.Add(documentVersion);
                context.SaveChanges();
            });

            // The caller's plan version is kept in step with the database, so it shows the new
            // document without being reloaded.
            if (planVersion.DocumentVersions == null) planVersion.DocumentVersions = new List<DocumentVersion>();
            // The in-memory list is updated only after the save succeeded; a failed save throws
            // before reaching here.
            planVersion.DocumentVersions.Add(documentVersion);
        }

        /// <summary>
        /// Copies the image into the temp folder of the document version under the effective
        /// file name of the annotation and stores it as binary of the document version.
        /// </summary>
        private void StoreImage(DocumentAnnotation annotation, string imagePath)
        {
            // Sets the path only in memory; the caller must persist it, as UpdateAnnotationImage
            // does through UpdateAnnotation.
            annotation.OriginalImagePath = imagePath;
            byte[] image = File.ReadAllBytes(imagePath);
            // The temp copy is written before the binary is saved, under the same effective file
            // name.
            WriteToTempDirectory(annotation.DocumentVersionId, annotation.EffectiveImageFileName, image);

            _databaseContextProxy.ExecuteDbOperation(context =>
            {
                context.DocumentBinaries.Add(new DocumentBinary
                {
                    Id = Guid.NewGuid(),
                    DocumentVersionId = annotation.DocumentVersionId,
                    FileName = annotation.EffectiveImageFileName,
                    Binary = image
                });
                context.SaveChanges();
            });
        }

        /// <summary>
        /// Removes the stored image of the annotation and its copy in the temp folder.
        /// </summary>
        private void RemoveImage(DocumentAnnotation annotation)
        {
            string fileName = annotation.EffectiveImageFileName;
            // Without an effective image name there is nothing to remove, in the database or on
            // disk.
            if (fileName == null) return;

            _databaseContextProxy.ExecuteDbOperation(context =>
            {
                // Removes every binary of this document version with that name, so duplicates left
                // by earlier calls go too.
                context.DocumentBinaries.RemoveRange(context.DocumentBinaries
                    .Where(b => b.DocumentVersionId == annotation.DocumentVersionId && b.FileName == fileName));
                context.SaveChanges();
            });

            string path = Path.Combine(_settingsManager.GetTempDocumentVersionDirectory(annotation.DocumentVersionId), fileName);
            // The temp copy is deleted only when it exists, so a missing file is not an error.
            if (File.Exists(path)) File.Delete(path);
        }

        private void WriteToTempDirectory(Guid documentVersionId, string fileName, byte[] content)
        {
            string directory = _settingsManager.GetTempDocumentVersionDirectory(documentVersionId);
            // CreateDirectory does nothing when the folder exists; WriteAllBytes replaces any file
            // of the same name.
            Directory.CreateDirectory(directory);
            File.WriteAllBytes(Path.Combine(directory, fileName), content);
        }

        private static string GetHash(string filePath)
        {
            using (var sha = SHA256.Create())
            using (FileStream stream = File.OpenRead(filePath))
            {
                // The 32 SHA-256 bytes become 64 uppercase hex characters once the dashes that
                // BitConverter puts between bytes are removed: "AB-CD-…" becomes "ABCD…".
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty);
            }
        }
    }
}
