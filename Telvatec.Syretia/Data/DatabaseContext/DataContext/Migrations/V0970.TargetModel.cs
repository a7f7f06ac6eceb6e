using System;
using Telvatec.Syretia.Data.DatabaseContext.DataContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Telvatec.Syretia.Data.DatabaseContext.DataContext.Migrations
{
    partial class V0970
    {
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "1.1.0-rtm-22752");

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CadTable", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("Deleted");

                    b.Property<string>("JsonTable");

                    b.Property<Guid?>("SourceId");

                    b.Property<string>("Title");

                    b.HasKey("Id");

                    b.HasIndex("SourceId");

                    b.ToTable("CadTables");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CadTableInspectionPlanVersion", b =>
                {
                    b.Property<Guid>("CadTableId");

                    b.Property<Guid>("InspectionPlanVersionId");

                    b.HasKey("CadTableId", "InspectionPlanVersionId");

                    b.HasIndex("InspectionPlanVersionId");

                    b.ToTable("CadTableInspectionPlanVersions");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int?>("CharacteristicNumber");

                    b.Property<int>("CharacteristicType");

                    b.Property<Guid>("ClassId");

                    b.Property<int>("Conditions");

                    b.Property<int>("Count");

                    b.Property<string>("CustomProperties");

                    b.Property<bool>("Deleted");

                    b.Property<string>("Fit");

                    b.Property<decimal?>("LowerTolerance");

                    b.Property<int>("MinMax");

                    b.Property<int>("NominalUnit");

                    b.Property<decimal?>("NominalValue");

                    b.Property<string>("OriginalCadText");

                    b.Property<string>("Reference");

                    b.Property<string>("ReferenceSystem");

                    b.Property<Guid?>("SourceId");

                    b.Property<Guid>("SpecialCategoryId");

                    b.Property<string>("Text");

                    b.Property<string>("ToleranceTableColumn");

                    b.Property<Guid?>("ToleranceTableId");

                    b.Property<int>("ToleranceUnit");

                    b.Property<decimal?>("UpperTolerance");

                    b.Property<bool>("UseToleranceTable");

                    b.HasKey("Id");

                    b.HasIndex("ClassId");

                    b.HasIndex("SourceId");

                    b.HasIndex("SpecialCategoryId");

                    b.ToTable("Characteristics");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicClass", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("CharacteristicType");

                    b.Property<int>("ClassGroup");

                    b.Property<string>("FriendlyName")
                        .IsRequired();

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

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicInspectionPlanVersion", b =>
                {
                    b.Property<Guid>("CharacteristicId");

                    b.Property<Guid>("InspectionPlanVersionId");

                    b.HasKey("CharacteristicId", "InspectionPlanVersionId");

                    b.HasIndex("InspectionPlanVersionId");

                    b.ToTable("CharacteristicInspectionPlanVersions");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicTag", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("ColorString");

                    b.Property<string>("FriendlyName")
                        .IsRequired();

                    b.Property<int>("Priority");

                    b.Property<Guid>("ProjectId");

                    b.HasKey("Id");

                    b.HasIndex("ProjectId");

                    b.ToTable("CharacteristicTags");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Document", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Name");

                    b.HasKey("Id");

                    b.ToTable("Documents");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.DocumentBinary", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<byte[]>("Binary");

                    b.Property<Guid>("DocumentVersionId");

                    b.Property<string>("FileName");

                    b.Property<bool>("IsLoadable");

                    b.HasKey("Id");

                    b.HasIndex("DocumentVersionId");

                    b.ToTable("DocumentBinaries");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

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

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersion", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CustomProperties");

                    b.Property<string>("Description");

                    b.Property<Guid>("ProjectId");

                    b.Property<string>("Title");

                    b.Property<string>("Version");

                    b.HasKey("Id");

                    b.HasIndex("ProjectId");

                    b.ToTable("InspectionPlanVersions");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristic", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("CharacteristicId");

                    b.Property<string>("Comment");

                    b.Property<string>("Label");

                    b.Property<string>("LanguageCode")
                        .IsRequired();

                    b.HasKey("Id");

                    b.HasIndex("CharacteristicId");

                    b.ToTable("LocalizedCharacteristics");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristicClass", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("CharacteristicClassId");

                    b.Property<string>("Description");

                    b.Property<string>("LanguageCode")
                        .IsRequired();

                    b.Property<string>("Name");

                    b.HasKey("Id");

                    b.HasIndex("CharacteristicClassId");

                    b.ToTable("LocalizedCharacteristicClasses");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristicTag", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("CharacteristicTagId");

                    b.Property<string>("Description");

                    b.Property<string>("LanguageCode")
                        .IsRequired();

                    b.Property<string>("Name");

                    b.HasKey("Id");

                    b.HasIndex("CharacteristicTagId");

                    b.ToTable("LocalizedCharacteristicTags");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedSpecialCategory", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Description");

                    b.Property<string>("LanguageCode")
                        .IsRequired();

                    b.Property<string>("Name");

                    b.Property<Guid>("SpecialCategoryId");

                    b.HasKey("Id");

                    b.HasIndex("SpecialCategoryId");

                    b.ToTable("LocalizedSpecialCategories");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedStampTemplate", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Description");

                    b.Property<string>("LanguageCode")
                        .IsRequired();

                    b.Property<string>("Name");

                    b.Property<Guid>("StampTemplateId");

                    b.HasKey("Id");

                    b.HasIndex("StampTemplateId");

                    b.ToTable("LocalizedStampTemplates");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Project", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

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

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadCharacteristic", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("CharacteristicId");

                    b.Property<string>("Handle");

                    b.Property<Guid>("VersionId");

                    b.HasKey("Id");

                    b.HasIndex("CharacteristicId");

                    b.HasIndex("VersionId");

                    b.ToTable("ReferencedCadCharacteristics");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadStamp", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Handle");

                    b.Property<Guid>("StampId");

                    b.Property<Guid>("VersionId");

                    b.HasKey("Id");

                    b.HasIndex("StampId");

                    b.HasIndex("VersionId");

                    b.ToTable("ReferencedCadStamps");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadStampTemplate", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Handle");

                    b.Property<Guid>("StampTemplateId");

                    b.Property<Guid>("VersionId");

                    b.HasKey("Id");

                    b.HasIndex("StampTemplateId");

                    b.HasIndex("VersionId");

                    b.ToTable("ReferencedCadStampTemplates");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadTable", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("CadTableId");

                    b.Property<string>("Handle");

                    b.Property<string>("OriginalHandle");

                    b.Property<Guid>("VersionId");

                    b.HasKey("Id");

                    b.HasIndex("CadTableId");

                    b.HasIndex("VersionId");

                    b.ToTable("ReferencedCadTables");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.SpecialCategory", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("FriendlyName")
                        .IsRequired();

                    b.Property<string>("ParentCategory");

                    b.Property<Guid>("ProjectId");

                    b.Property<Guid>("StampTemplateId");

                    b.HasKey("Id");

                    b.HasIndex("ProjectId");

                    b.HasIndex("StampTemplateId");

                    b.ToTable("SpecialCategories");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Stamp", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("CharacteristicId");

                    b.Property<string>("CustomProperties");

                    b.Property<string>("DrawingCoordinate");

                    b.Property<Guid>("StampTemplateId");

                    b.Property<string>("Text");

                    b.HasKey("Id");

                    b.HasIndex("CharacteristicId");

                    b.HasIndex("StampTemplateId");

                    b.ToTable("Stamps");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.StampTemplate", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("Alpha");

                    b.Property<string>("ColorString")
                        .IsRequired();

                    b.Property<int>("DefaultPosition");

                    b.Property<double>("DistanceToText");

                    b.Property<bool>("FillStamp");

                    b.Property<int>("Form");

                    b.Property<double>("MinDistanceForConnectionLine");

                    b.Property<string>("Prefix")
                        .IsRequired();

                    b.Property<Guid>("ProjectId");

                    b.Property<double>("Radius");

                    b.Property<string>("Suffix")
                        .IsRequired();

                    b.HasKey("Id");

                    b.HasIndex("ProjectId");

                    b.ToTable("StampTemplates");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.TaggedCharacteristic", b =>
                {
                    b.Property<Guid>("CharacteristicId");

                    b.Property<Guid>("CharacteristicTagId");

                    b.HasKey("CharacteristicId", "CharacteristicTagId");

                    b.HasIndex("CharacteristicTagId");

                    b.ToTable("CharacteristicTagCharacteristics");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CadTable", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CadTable", "Source")
                        .WithMany()
                        .HasForeignKey("SourceId");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CadTableInspectionPlanVersion", b =>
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

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicClass", "Class")
                        .WithMany("Characteristics")
                        .HasForeignKey("ClassId");

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", "Source")
                        .WithMany()
                        .HasForeignKey("SourceId");

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.SpecialCategory", "SpecialCategory")
                        .WithMany("Characteristics")
                        .HasForeignKey("SpecialCategoryId");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicClass", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Project", "Project")
                        .WithMany("CharacteristicClasses")
                        .HasForeignKey("ProjectId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicInspectionPlanVersion", b =>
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

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicTag", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Project", "Project")
                        .WithMany("CharacteristicTags")
                        .HasForeignKey("ProjectId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.DocumentBinary", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", "DocumentVersion")
                        .WithMany("DocumentBinaries")
                        .HasForeignKey("DocumentVersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Document")
                        .WithMany("DocumentVersions")
                        .HasForeignKey("DocumentId");

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersion", "InspectionPlanVersion")
                        .WithMany("DocumentVersions")
                        .HasForeignKey("InspectionPlanVersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersion", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Project", "Project")
                        .WithMany("InspectionPlanVersions")
                        .HasForeignKey("ProjectId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristic", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", "Characteristic")
                        .WithMany("LocalizedProperties")
                        .HasForeignKey("CharacteristicId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristicClass", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicClass", "CharacteristicClass")
                        .WithMany("LocalizedProperties")
                        .HasForeignKey("CharacteristicClassId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristicTag", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicTag", "CharacteristicTag")
                        .WithMany("LocalizedProperties")
                        .HasForeignKey("CharacteristicTagId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedSpecialCategory", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.SpecialCategory", "SpecialCategory")
                        .WithMany("LocalizedProperties")
                        .HasForeignKey("SpecialCategoryId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedStampTemplate", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.StampTemplate", "StampTemplate")
                        .WithMany("LocalizedProperties")
                        .HasForeignKey("StampTemplateId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadCharacteristic", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", "Characteristic")
                        .WithMany("ReferencedCadCharacteristics")
                        .HasForeignKey("CharacteristicId");

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", "Version")
                        .WithMany("ReferencedCadCharacteristics")
                        .HasForeignKey("VersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadStamp", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Stamp", "Stamp")
                        .WithMany("ReferencedCadStamps")
                        .HasForeignKey("StampId");

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", "Version")
                        .WithMany("ReferencedCadStamps")
                        .HasForeignKey("VersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadStampTemplate", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.StampTemplate", "StampTemplate")
                        .WithMany("ReferencedCadStampTemplates")
                        .HasForeignKey("StampTemplateId");

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", "Version")
                        .WithMany("ReferencedCadStampTemplates")
                        .HasForeignKey("VersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadTable", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CadTable", "CadTable")
                        .WithMany("ReferencedCadTables")
                        .HasForeignKey("CadTableId");

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", "Version")
                        .WithMany("ReferencedCadTables")
                        .HasForeignKey("VersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.SpecialCategory", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Project", "Project")
                        .WithMany("SpecialCategories")
                        .HasForeignKey("ProjectId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.StampTemplate", "StampTemplate")
                        .WithMany("SpecialCategories")
                        .HasForeignKey("StampTemplateId");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Stamp", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", "Characteristic")
                        .WithMany("Stamps")
                        .HasForeignKey("CharacteristicId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.StampTemplate", "StampTemplate")
                        .WithMany("Stamps")
                        .HasForeignKey("StampTemplateId");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.StampTemplate", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Project", "Project")
                        .WithMany("StampTemplates")
                        .HasForeignKey("ProjectId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.TaggedCharacteristic", b =>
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
