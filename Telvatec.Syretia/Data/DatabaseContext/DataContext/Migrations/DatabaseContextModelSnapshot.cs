/*
 * Describes to the migration tooling the database schema that the DatabaseContext model had at the
 * last migration, so the next migration can be computed as the difference from it. BuildModel
 * works in two passes over the same entity names. The first pass declares each entity's columns,
 * primary key, indexes and table name. The second adds the foreign-key relationships and their
 * delete behavior. Entities are named by full type-name strings rather than CLR types, so the
 * snapshot keeps describing this schema even if the model classes change later.
 */
using System;
using Telvatec.Syretia.CrossCutting.DataModel;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Telvatec.Syretia.Data.DatabaseContext.DataContext.Migrations
{
	/// <summary>
	/// The attribute links this snapshot to DatabaseContext. When a new migration is added for that
	/// context, the tooling loads this class and compares its model with the current one.
	/// </summary>
	[DbContext(typeof(DatabaseContext))]
	internal class DatabaseContextModelSnapshot : ModelSnapshot
	{
		/// <summary>
		/// Each Entity call with a name already seen reopens the same entity type. That is how the
		/// second group of calls attaches relationships to entities whose columns and keys were set
		/// up earlier in this method.
		/// </summary>
		protected override void BuildModel(ModelBuilder modelBuilder)
		{
			// Stores the tooling version string as a model annotation; it is metadata only and
			// adds no column or table.
			modelBuilder.HasAnnotation("ProductVersion", "2.2.6-servicing-10079");

			// SourceId is a nullable Guid, so a CadTable row may point at another CadTable row or
			// at none; the relationship itself is declared in the second pass.
			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CadTable", delegate(EntityTypeBuilder b)
			{
				// ValueGeneratedOnAdd lets a new Guid key be supplied at insert time, so code
				// creating a CadTable need not assign Id itself.
				b.Property<Guid>("Id").ValueGeneratedOnAdd();
				b.Property<bool>("Deleted");
				b.Property<string>("JsonTable");
				b.Property<Guid?>("SourceId");
				b.Property<string>("Title");
				b.HasKey("Id");
				// The index on SourceId backs the self-referencing foreign key, so finding rows by
				// their SourceId does not scan the whole table.
				b.HasIndex("SourceId");
				b.ToTable("CadTables");
			});

			// Join entity between CadTable and InspectionPlanVersion with no key of its own. The
			// pair of ids is the primary key, so a table can be linked to a given plan version
			// only once. Neither id is generated, so the caller must set both.
			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CadTableInspectionPlanVersion", delegate(EntityTypeBuilder b)
			{
				b.Property<Guid>("CadTableId");
				b.Property<Guid>("InspectionPlanVersionId");
				b.HasKey("CadTableId", "InspectionPlanVersionId");
				// Only the second key column gets its own index. The composite primary key already
				// starts with CadTableId and serves lookups by that column, while lookups by plan
				// version need this index.
				b.HasIndex("InspectionPlanVersionId");
				b.ToTable("CadTableInspectionPlanVersions");
			});

			// Only ClassId, SourceId and SpecialCategoryId get relationships and indexes. The
			// other Guid columns, such as CompareSourceId, DirectCompareSourceId and
			// ToleranceTableId, have neither in this model, so no foreign key checks that they
			// point at existing rows.
			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", delegate(EntityTypeBuilder b)
			{
				b.Property<Guid>("Id").ValueGeneratedOnAdd();
				// Nullable int, so a characteristic can exist without a number. Int columns such
				// as CharacteristicType, Conditions, MinMax and the unit fields are stored as
				// plain integers, and the model adds no constraint on their values.
				b.Property<int?>("CharacteristicNumber");
				b.Property<int>("CharacteristicType");
				// ClassId and SpecialCategoryId are non-nullable Guids, so every characteristic
				// must belong to exactly one class and one special category. Both relationships
				// are restricted on delete in the second pass.
				b.Property<Guid>("ClassId");
				b.Property<Guid?>("CompareSourceId");
				b.Property<int>("Conditions");
				b.Property<string>("ConditionsString");
				b.Property<int>("Count");
				b.Property<string>("CustomProperties");
				b.Property<bool>("Deleted");
				b.Property<Guid?>("DirectCompareSourceId");
				b.Property<string>("Fit");
				b.Property<int?>("IcpId");
				// Tolerances and the nominal value are stored as strings, not numbers, so the
				// database neither parses nor compares them; any numeric handling has to happen in
				// code.
				b.Property<string>("LowerTolerance");
				b.Property<int>("MinMax");
				b.Property<int>("NominalUnit");
				b.Property<string>("NominalValue");
				b.Property<string>("OriginalCadText");
				b.Property<string>("Postfix");
				b.Property<string>("Prefix");
				b.Property<string>("Reference");
				b.Property<string>("ReferenceSystem");
				b.Property<string>("SortNumber");
				b.Property<Guid?>("SourceId");
				b.Property<int>("SourceType");
				b.Property<Guid>("SpecialCategoryId");
				b.Property<string>("Text");
				b.Property<string>("ToleranceTableColumn");
				b.Property<Guid?>("ToleranceTableId");
				b.Property<int>("ToleranceUnit");
				b.Property<string>("UpperTolerance");
				b.Property<bool>("UseToleranceTable");
				b.HasKey("Id");
				b.HasIndex("ClassId");
				b.HasIndex("SourceId");
				b.HasIndex("SpecialCategoryId");
				b.ToTable("Characteristics");
			});

			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicClass", delegate(EntityTypeBuilder b)
			{
				b.Property<Guid>("Id").ValueGeneratedOnAdd();
				b.Property<int>("CharacteristicType");
				b.Property<int>("ClassGroup");
				// FriendlyName is the only required string of a class; every other string column
				// here is nullable.
				b.Property<string>("FriendlyName").IsRequired();
				b.Property<bool>("IsEnabled");
				b.Property<int>("NominalUnit");
				b.Property<int>("OldTelvatecId");
				b.Property<string>("ParentClass");
				b.Property<Guid>("ProjectId");
				b.Property<int>("QdasClass");
				b.Property<int>("ToleranceUnit");
				b.HasKey("Id");
				b.HasIndex("ProjectId");
				b.ToTable("CharacteristicClasses");
			});

			// Same shape as CadTableInspectionPlanVersion: a composite key of characteristic and
			// plan version, so a characteristic appears in a given plan version at most once.
			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicInspectionPlanVersion", delegate(EntityTypeBuilder b)
			{
				b.Property<Guid>("CharacteristicId");
				b.Property<Guid>("InspectionPlanVersionId");
				b.HasKey("CharacteristicId", "InspectionPlanVersionId");
				b.HasIndex("InspectionPlanVersionId");

				b.ToTable("CharacteristicInspectionPlanVersions");
			});

			// Tags belong to a project through the required ProjectId. MappedIcpIds is a single
			// string column, so whatever it lists is packed into one value and is not linked by
			// foreign keys.
			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicTag", delegate(EntityTypeBuilder b)
			{
				b.Property<Guid>("Id").ValueGeneratedOnAdd();
				b.Property<string>("ColorString");
				b.Property<string>("FriendlyName").IsRequired();
				b.Property<string>("MappedIcpIds");
				b.Property<int>("Priority");
				b.Property<Guid>("ProjectId");
				b.HasKey("Id");
				b.HasIndex("ProjectId");
				b.ToTable("CharacteristicTags");
			});

			// Document holds only a name. Its versions hang off it through the nullable
			// DocumentVersion.DocumentId, so a version can also exist with no document.
			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Document", delegate(EntityTypeBuilder b)
			{
				b.Property<Guid>("Id").ValueGeneratedOnAdd();
				b.Property<string>("Name");
				b.HasKey("Id");
				b.ToTable("Documents");
			});

			// Annotation geometry and styling are flat columns on one row. The only link is the
			// required DocumentVersionId, which cascades in the second pass, so annotations are
			// deleted with their document version.
			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.DocumentAnnotation", delegate(EntityTypeBuilder b)
			{
				b.Property<Guid>("Id").ValueGeneratedOnAdd();
				b.Property<double>("Angle");
				b.Property<string>("BackgroundColor");
				b.Property<string>("BorderColor");
				b.Property<int>("BorderShape");
				b.Property<double>("BorderThickness");
				b.Property<double>("CornerRadius");
				b.Property<Guid>("DocumentVersionId");
				b.Property<bool>("FitToText");
				b.Property<string>("Font");
				b.Property<double>("FontSize");
				b.Property<string>("Handle");
				b.Property<double>("Height");
				b.Property<int>("HorizontalAlignment");
				b.Property<double>("LineSpacingFactor");
				b.Property<string>("Name");
				b.Property<double>("Nx");
				b.Property<double>("Ny");
				b.Property<double>("Nz");
				b.Property<string>("OriginalImagePath");
				b.Property<double>("Padding");
				b.Property<string>("Text");
				b.Property<string>("TextColor");
				b.Property<bool>("Uniform");
				b.Property<int>("VerticalAlignment");
				b.Property<double>("Width");
				b.Property<double>("X");
				b.Property<double>("Y");
				b.Property<double>("Z");
				b.HasKey("Id");
				b.HasIndex("DocumentVersionId");
				b.ToTable("DocumentAnnotations");
			});

			// Binary is a byte array column in the same row as the file name, so loading a whole
			// DocumentBinary entity reads the full content unless the query selects fewer columns.
			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.DocumentBinary", delegate(EntityTypeBuilder b)
			{
				b.Property<Guid>("Id").ValueGeneratedOnAdd();
				b.Property<byte[]>("Binary");
				b.Property<Guid>("DocumentVersionId");
				b.Property<string>("FileName");
				b.Property<bool>("IsLoadable");
				b.HasKey("Id");
				b.HasIndex("DocumentVersionId");
				b.ToTable("DocumentBinaries");
			});

			// A document version belongs to exactly one inspection plan version (required id) and
			// at most one document (nullable id). Both ids are indexed for the relationships
			// defined in the second pass.
			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", delegate(EntityTypeBuilder b)
			{
				b.Property<Guid>("Id").ValueGeneratedOnAdd();
				b.Property<string>("CustomProperties");
				b.Property<string>("Description");
				b.Property<Guid?>("DocumentId");
				b.Property<Guid>("InspectionPlanVersionId");
				b.Property<string>("InternalFileName");
				b.Property<string>("OriginalFileName");
				b.Property<string>("OriginalHash");
				b.Property<string>("Title");
				b.Property<string>("Version");
				b.HasKey("Id");
				b.HasIndex("DocumentId");
				b.HasIndex("InspectionPlanVersionId");
				b.ToTable("DocumentVersions");
			});

			// Plan versions carry a required ProjectId. The relationship below gives them no
			// reference navigation to Project; only the Project side has a collection.
			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersion", delegate(EntityTypeBuilder b)
			{
				b.Property<Guid>("Id").ValueGeneratedOnAdd();
				b.Property<string>("CustomProperties");
				b.Property<string>("Description");
				b.Property<Guid>("ProjectId");
				b.Property<string>("Title");
				b.Property<string>("Version");
				b.HasKey("Id");
				b.HasIndex("ProjectId");
				b.ToTable("InspectionPlanVersions");
			});

			// Key-value attributes are keyed by plan version id and Key together, so each key
			// appears at most once per plan version. No separate index on InspectionPlanVersionId
			// is declared, because the primary key begins with that column.
			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersionAttribute", delegate(EntityTypeBuilder b)
			{
				b.Property<Guid>("InspectionPlanVersionId");
				// Key is part of the primary key, so it cannot be null in the database even though
				// it is a string property.
				b.Property<string>("Key");
				b.Property<string>("Value");
				b.HasKey("InspectionPlanVersionId", "Key");
				b.ToTable("InspectionPlanVersionAttributes");
			});

			// Each Localized entity has the same shape: its own Guid key, a required LanguageCode
			// and a required parent id with a non-unique index. The schema itself therefore allows
			// several rows for the same parent and language code.
			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristic", delegate(EntityTypeBuilder b)
			{
				b.Property<Guid>("Id").ValueGeneratedOnAdd();
				b.Property<Guid>("CharacteristicId");
				b.Property<string>("Comment");
				b.Property<string>("Label");
				b.Property<string>("LanguageCode").IsRequired();
				b.HasKey("Id");
				b.HasIndex("CharacteristicId");
				b.ToTable("LocalizedCharacteristics");
			});

			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristicClass", delegate(EntityTypeBuilder b)
			{
				b.Property<Guid>("Id").ValueGeneratedOnAdd();
				b.Property<Guid>("CharacteristicClassId");
				b.Property<string>("Description");
				b.Property<string>("LanguageCode").IsRequired();
				b.Property<string>("Name");
				b.HasKey("Id");
				b.HasIndex("CharacteristicClassId");
				b.ToTable("LocalizedCharacteristicClasses");
			});

			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristicTag", delegate(EntityTypeBuilder b)
			{
				b.Property<Guid>("Id").ValueGeneratedOnAdd();
				b.Property<Guid>("CharacteristicTagId");
				b.Property<string>("Description");
				b.Property<string>("LanguageCode").IsRequired();
				b.Property<string>("Name");
				b.HasKey("Id");
				b.HasIndex("CharacteristicTagId");
				b.ToTable("LocalizedCharacteristicTags");
			});

			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedSpecialCategory", delegate(EntityTypeBuilder b)
			{
				b.Property<Guid>("Id").ValueGeneratedOnAdd();
				b.Property<string>("Description");
				b.Property<string>("LanguageCode").IsRequired();
				b.Property<string>("Name");
				b.Property<Guid>("SpecialCategoryId");
				b.HasKey("Id");
				b.HasIndex("SpecialCategoryId");
				b.ToTable("LocalizedSpecialCategories");
			});

			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedStampTemplate", delegate(EntityTypeBuilder b)
			{
				b.Property<Guid>("Id").ValueGeneratedOnAdd();
				b.Property<string>("Description");
				b.Property<string>("LanguageCode").IsRequired();
				b.Property<string>("Name");
				b.Property<Guid>("StampTemplateId");
				b.HasKey("Id");
				b.HasIndex("StampTemplateId");
				b.ToTable("LocalizedStampTemplates");
			});

			// Project is the root of most cascades in the second pass. Deleting one reaches its
			// classes, tags, plan versions, special categories and stamp templates. AngleTable,
			// LengthTable and RoundnessTable are nullable Guids with no relationship declared, so
			// no foreign key guards them.
			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Project", delegate(EntityTypeBuilder b)
			{
				b.Property<Guid>("Id").ValueGeneratedOnAdd();
				b.Property<string>("AngleColumn");
				b.Property<Guid?>("AngleTable");
				b.Property<string>("CustomProperties");
				b.Property<string>("Description");
				b.Property<string>("LengthColumn");
				b.Property<Guid?>("LengthTable");
				b.Property<string>("RoundnessColumn");
				b.Property<Guid?>("RoundnessTable");
				b.Property<string>("Title");
				b.HasKey("Id");
				b.ToTable("Projects");
			});

			// Each of the four CAD reference entities ties one item to a document version through
			// a string Handle. Each has two required ids: one cascades from the version and the
			// other is restricted from the referenced item.
			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadCharacteristic", delegate(EntityTypeBuilder b)
			{
				b.Property<Guid>("Id").ValueGeneratedOnAdd();
				b.Property<Guid>("CharacteristicId");
				b.Property<bool>("Deleted");
				b.Property<string>("Handle");
				b.Property<Guid>("VersionId");
				b.HasKey("Id");
				b.HasIndex("CharacteristicId");
				b.HasIndex("VersionId");
				b.ToTable("ReferencedCadCharacteristics");
			});

			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadStamp", delegate(EntityTypeBuilder b)
			{
				b.Property<Guid>("Id").ValueGeneratedOnAdd();
				b.Property<string>("Handle");
				b.Property<Guid>("StampId");
				b.Property<Guid>("VersionId");
				b.HasKey("Id");
				b.HasIndex("StampId");
				b.HasIndex("VersionId");
				b.ToTable("ReferencedCadStamps");
			});

			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadStampTemplate", delegate(EntityTypeBuilder b)
			{
				b.Property<Guid>("Id").ValueGeneratedOnAdd();
				b.Property<string>("Handle");
				b.Property<Guid>("StampTemplateId");
				b.Property<Guid>("VersionId");
				b.HasKey("Id");
				b.HasIndex("StampTemplateId");
				b.HasIndex("VersionId");
				b.ToTable("ReferencedCadStampTemplates");
			});

			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadTable", delegate(EntityTypeBuilder b)
			{
				b.Property<Guid>("Id").ValueGeneratedOnAdd();
				b.Property<Guid>("CadTableId");
				b.Property<string>("Handle");
				// OriginalHandle appears next to Handle only on table references. Neither handle
				// column is indexed, so lookups by handle scan the table.
				b.Property<string>("OriginalHandle");
				b.Property<Guid>("VersionId");
				b.HasKey("Id");
				b.HasIndex("CadTableId");
				b.HasIndex("VersionId");
				b.ToTable("ReferencedCadTables");
			});

			// UserId is a plain int with no relationship. StampTemplateId is required, so every
			// special category needs an existing stamp template.
			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.SpecialCategory", delegate(EntityTypeBuilder b)
			{
				b.Property<Guid>("Id").ValueGeneratedOnAdd();
				b.Property<string>("FriendlyName").IsRequired();
				b.Property<string>("MappedIcpIds");
				b.Property<string>("ParentCategory");
				b.Property<int>("Priority");
				b.Property<Guid>("ProjectId");
				b.Property<Guid>("StampTemplateId");
				b.Property<int>("UserId");
				b.HasKey("Id");
				b.HasIndex("ProjectId");
				b.HasIndex("StampTemplateId");
				b.ToTable("SpecialCategories");
			});

			// A stamp needs both a characteristic and a stamp template. DrawingCoordinate is
			// stored as one string rather than as numeric columns.
			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Stamp", delegate(EntityTypeBuilder b)
			{
				b.Property<Guid>("Id").ValueGeneratedOnAdd();
				b.Property<Guid>("CharacteristicId");
				b.Property<Guid?>("CompareSourceId");
				b.Property<string>("CustomProperties");
				b.Property<string>("DrawingCoordinate");
				b.Property<Guid>("StampTemplateId");
				b.Property<string>("Text");
				b.HasKey("Id");
				b.HasIndex("CharacteristicId");
				b.HasIndex("StampTemplateId");
				b.ToTable("Stamps");
			});

			// ColorString, Prefix and Suffix are marked required, so a template row cannot hold
			// null in any of them.
			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.StampTemplate", delegate(EntityTypeBuilder b)
			{
				b.Property<Guid>("Id").ValueGeneratedOnAdd();
				b.Property<int>("Alpha");
				b.Property<string>("ColorString").IsRequired();
				b.Property<int>("DefaultPosition");
				b.Property<double>("DistanceToText");
				b.Property<bool>("FillStamp");
				b.Property<int>("Form");
				b.Property<double>("MinDistanceForConnectionLine");
				b.Property<string>("Prefix").IsRequired();
				b.Property<Guid>("ProjectId");
				b.Property<double>("Radius");
				b.Property<string>("Suffix").IsRequired();
				b.HasKey("Id");
				b.HasIndex("ProjectId");
				b.ToTable("StampTemplates");
			});

			// TaggedCharacteristic maps to the table CharacteristicTagCharacteristics, so the
			// table name does not follow the entity name. The composite key forbids tagging the
			// same characteristic with the same tag twice.
			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.TaggedCharacteristic", delegate(EntityTypeBuilder b)
			{
				b.Property<Guid>("CharacteristicId");
				b.Property<Guid>("CharacteristicTagId");
				b.HasKey("CharacteristicId", "CharacteristicTagId");
				b.HasIndex("CharacteristicTagId");
				b.ToTable("CharacteristicTagCharacteristics");
			});

			// Start of the second pass, which declares relationships only. WithMany() without a
			// name gives CadTable no inverse collection for rows that use it as Source. With no
			// OnDelete given, the default for an optional relationship applies instead of a
			// cascade.
			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CadTable", delegate(EntityTypeBuilder b)
			{
				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CadTable", "Source")
					.WithMany()
					.HasForeignKey("SourceId");
			});

			// Both sides cascade, so deleting either a CadTable or a plan version removes its link
			// rows without touching the other side.
			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CadTableInspectionPlanVersion", delegate(EntityTypeBuilder b)
			{
				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CadTable", "CadTable")
					.WithMany("CadTableInspectionPlanVersions")
					.HasForeignKey("CadTableId")
					.OnDelete(DeleteBehavior.Cascade);

				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersion", "InspectionPlanVersion")
					.WithMany("CadTableInspectionPlanVersions")
					.HasForeignKey("InspectionPlanVersionId")
					.OnDelete(DeleteBehavior.Cascade);
			});

			// Restrict on Class and SpecialCategory means a class or category that still has
			// characteristics cannot be deleted; those characteristics must be moved or removed
			// first.
			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", delegate(EntityTypeBuilder b)
			{
				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicClass", "Class")
					.WithMany("Characteristics")
					.HasForeignKey("ClassId")
					.OnDelete(DeleteBehavior.Restrict);

				// Optional self-reference like CadTable.Source: there is no inverse collection and
				// no cascade, so deleting a source characteristic does not delete the
				// characteristics pointing at it.
				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", "Source")
					.WithMany()
					.HasForeignKey("SourceId");

				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.SpecialCategory", "SpecialCategory")
					.WithMany("Characteristics")
					.HasForeignKey("SpecialCategoryId")
					.OnDelete(DeleteBehavior.Restrict);
			});

			// Worked case: deleting a Project cascades to its CharacteristicClasses, but
			// Characteristic.Class is Restrict. If any of those classes still has characteristics,
			// the delete fails rather than leave characteristics without a class.
			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicClass", delegate(EntityTypeBuilder b)
			{
				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Project", "Project")
					.WithMany("CharacteristicClasses")
					.HasForeignKey("ProjectId")
					.OnDelete(DeleteBehavior.Cascade);
			});

			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicInspectionPlanVersion", delegate(EntityTypeBuilder b)
			{
				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", "Characteristic")
					.WithMany("CharacteristicInspectionPlanVersions")
					.HasForeignKey("CharacteristicId")
					.OnDelete(DeleteBehavior.Cascade);

				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersion", "InspectionPlanVersion")
					.WithMany("CharacteristicInspectionPlanVersions")
					.HasForeignKey("InspectionPlanVersionId")
					.OnDelete(DeleteBehavior.Cascade);
			});

			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicTag", delegate(EntityTypeBuilder b)
			{
				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Project", "Project")
					.WithMany("CharacteristicTags")
					.HasForeignKey("ProjectId")
					.OnDelete(DeleteBehavior.Cascade);
			});

			// Annotations, binaries and all four kinds of CAD references cascade from their
			// document version, so removing a version removes everything attached to it.
			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.DocumentAnnotation", delegate(EntityTypeBuilder b)
			{
				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", "DocumentVersion")
					.WithMany("Annotations")
					.HasForeignKey("DocumentVersionId")
					.OnDelete(DeleteBehavior.Cascade);
			});

			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.DocumentBinary", delegate(EntityTypeBuilder b)
			{
				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", "DocumentVersion")
					.WithMany("DocumentBinaries")
					.HasForeignKey("DocumentVersionId")
					.OnDelete(DeleteBehavior.Cascade);
			});

			// HasOne with only a type name gives DocumentVersion no navigation to Document, and
			// the nullable DocumentId is the only link. With no OnDelete, the optional default
			// applies, so deleting a Document does not cascade to its versions.
			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", delegate(EntityTypeBuilder b)
			{
				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Document")
					.WithMany("DocumentVersions")
					.HasForeignKey("DocumentId");

				// Required and cascading: deleting a plan version deletes its document versions,
				// which in turn cascade to their annotations, binaries and CAD references.
				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersion", "InspectionPlanVersion")
					.WithMany("DocumentVersions")
					.HasForeignKey("InspectionPlanVersionId")
					.OnDelete(DeleteBehavior.Cascade);
			});

			// Like the Document link, this declares no navigation on InspectionPlanVersion.
			// ProjectId is required and cascades, so a project's plan versions are deleted with
			// it.
			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersion", delegate(EntityTypeBuilder b)
			{
				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Project")
					.WithMany("InspectionPlanVersions")
					.HasForeignKey("ProjectId")
					.OnDelete(DeleteBehavior.Cascade);
			});

			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersionAttribute", delegate(EntityTypeBuilder b)
			{
				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersion", "InspectionPlanVersion")
					.WithMany("Attributes")
					.HasForeignKey("InspectionPlanVersionId")
					.OnDelete(DeleteBehavior.Cascade);
			});

			// Each localized row cascades from its parent, so removing a characteristic, class,
			// tag, special category or stamp template also removes its localized rows.
			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristic", delegate(EntityTypeBuilder b)
			{
				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", "Characteristic")
					.WithMany("LocalizedProperties")
					.HasForeignKey("CharacteristicId")
					.OnDelete(DeleteBehavior.Cascade);
			});

			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristicClass", delegate(EntityTypeBuilder b)
			{
				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicClass", "CharacteristicClass")
					.WithMany("LocalizedProperties")
					.HasForeignKey("CharacteristicClassId")
					.OnDelete(DeleteBehavior.Cascade);
			});

			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristicTag", delegate(EntityTypeBuilder b)
			{
				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicTag", "CharacteristicTag")
					.WithMany("LocalizedProperties")
					.HasForeignKey("CharacteristicTagId")
					.OnDelete(DeleteBehavior.Cascade);
			});

			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedSpecialCategory", delegate(EntityTypeBuilder b)
			{
				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.SpecialCategory", "SpecialCategory")
					.WithMany("LocalizedProperties")
					.HasForeignKey("SpecialCategoryId")
					.OnDelete(DeleteBehavior.Cascade);
			});

			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedStampTemplate", delegate(EntityTypeBuilder b)
			{
				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.StampTemplate", "StampTemplate")
					.WithMany("LocalizedProperties")
					.HasForeignKey("StampTemplateId")
					.OnDelete(DeleteBehavior.Cascade);
			});

			// Restrict on the characteristic side means a characteristic still referenced in a
			// document version cannot be deleted until those references are gone. Deleting the
			// version removes them by cascade.
			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadCharacteristic", delegate(EntityTypeBuilder b)
			{
				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", "Characteristic")
					.WithMany("ReferencedCadCharacteristics")
					.HasForeignKey("CharacteristicId")
					.OnDelete(DeleteBehavior.Restrict);

				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", "Version")
					.WithMany("ReferencedCadCharacteristics")
					.HasForeignKey("VersionId")
					.OnDelete(DeleteBehavior.Cascade);
			});

			// Same pattern for stamps. Stamp cascades from its Characteristic, but a stamp with
			// CAD references cannot be deleted, so deleting a characteristic whose stamps are
			// referenced fails.
			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadStamp", delegate(EntityTypeBuilder b)
			{
				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Stamp", "Stamp")
					.WithMany("ReferencedCadStamps")
					.HasForeignKey("StampId")
					.OnDelete(DeleteBehavior.Restrict);

				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", "Version")
					.WithMany("ReferencedCadStamps")
					.HasForeignKey("VersionId")
					.OnDelete(DeleteBehavior.Cascade);
			});

			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadStampTemplate", delegate(EntityTypeBuilder b)
			{
				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.StampTemplate", "StampTemplate")
					.WithMany("ReferencedCadStampTemplates")
					.HasForeignKey("StampTemplateId")
					.OnDelete(DeleteBehavior.Restrict);

				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", "Version")
					.WithMany("ReferencedCadStampTemplates")
					.HasForeignKey("VersionId")
					.OnDelete(DeleteBehavior.Cascade);
			});

			// Restricted: a CadTable placed in any document version cannot be deleted while that
			// reference exists.
			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadTable", delegate(EntityTypeBuilder b)
			{
				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CadTable", "CadTable")
					.WithMany("ReferencedCadTables")
					.HasForeignKey("CadTableId")
					.OnDelete(DeleteBehavior.Restrict);

				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", "Version")
					.WithMany("ReferencedCadTables")
					.HasForeignKey("VersionId")
					.OnDelete(DeleteBehavior.Cascade);
			});

			// A special category cascades from its project but is restricted on its stamp
			// template. A stamp template still used by a category therefore cannot be deleted on
			// its own.
			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.SpecialCategory", delegate(EntityTypeBuilder b)
			{
				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Project", "Project")
					.WithMany("SpecialCategories")
					.HasForeignKey("ProjectId")
					.OnDelete(DeleteBehavior.Cascade);

				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.StampTemplate", "StampTemplate")
					.WithMany("SpecialCategories")
					.HasForeignKey("StampTemplateId")
					.OnDelete(DeleteBehavior.Restrict);
			});

			// Stamps are deleted with their characteristic but block deletion of the stamp
			// template they use.
			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Stamp", delegate(EntityTypeBuilder b)
			{
				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", "Characteristic")
					.WithMany("Stamps")
					.HasForeignKey("CharacteristicId")
					.OnDelete(DeleteBehavior.Cascade);

				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.StampTemplate", "StampTemplate")
					.WithMany("Stamps")
					.HasForeignKey("StampTemplateId")
					.OnDelete(DeleteBehavior.Restrict);
			});

			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.StampTemplate", delegate(EntityTypeBuilder b)
			{
				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Project", "Project")
					.WithMany("StampTemplates")
					.HasForeignKey("ProjectId")
					.OnDelete(DeleteBehavior.Cascade);
			});

			// Both sides cascade, so removing a characteristic or a tag clears only its tag
			// assignments and leaves the other side intact.
			modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.TaggedCharacteristic", delegate(EntityTypeBuilder b)
			{
				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", "Characteristic")
					.WithMany("TaggedCharacteristics")
					.HasForeignKey("CharacteristicId")
					.OnDelete(DeleteBehavior.Cascade);

				b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicTag", "CharacteristicTag")
					.WithMany("TaggedCharacteristics")
					.HasForeignKey("CharacteristicTagId")
					.OnDelete(DeleteBehavior.Cascade);
			});
		}
	}
}
