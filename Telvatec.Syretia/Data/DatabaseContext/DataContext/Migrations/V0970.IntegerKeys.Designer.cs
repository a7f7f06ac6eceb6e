using Telvatec.Syretia.Data.DatabaseContext.DataContext;
using Telvatec.Syretia.Data.DatabaseContext.DataContext.Migrations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Telvatec.Syretia.Data.DatabaseContext.DataContext.Migrations
{
    [DbContext(typeof(DatabaseContext))]
    [Migration("20170308173013_V0.9.7.0")]
    partial class V0970
    {
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "1.1.0")
                .HasAnnotation("Relational:Sequence:dbSequence", "'dbSequence', '', '1', '10000', '', '1', 'True'");

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CadTableInspectionPlanVersion", b =>
                {
                    b.Property<int>("CadTableId");

                    b.Property<int>("InspectionPlanVersionId");

                    b.HasKey("CadTableId", "InspectionPlanVersionId");

                    b.HasIndex("CadTableId");

                    b.HasIndex("InspectionPlanVersionId");

                    b.ToTable("CadTableInspectionPlanVersions");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicInspectionPlanVersion", b =>
                {
                    b.Property<int>("CharacteristicId");

                    b.Property<int>("InspectionPlanVersionId");

                    b.HasKey("CharacteristicId", "InspectionPlanVersionId");

                    b.HasIndex("CharacteristicId");

                    b.HasIndex("InspectionPlanVersionId");

                    b.ToTable("CharacteristicInspectionPlanVersions");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicTagCharacteristic", b =>
                {
                    b.Property<int>("CharacteristicId");

                    b.Property<int>("CharacteristicTagId");

                    b.HasKey("CharacteristicId", "CharacteristicTagId");

                    b.HasIndex("CharacteristicId");

                    b.HasIndex("CharacteristicTagId");

                    b.ToTable("CharacteristicTagCharacteristics");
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

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicTagCharacteristic", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", "Characteristic")
                        .WithMany("CharacteristicTagCharacteristics")
                        .HasForeignKey("CharacteristicId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicTag", "CharacteristicTag")
                        .WithMany("CharacteristicTagCharacteristics")
                        .HasForeignKey("CharacteristicTagId")
                        .OnDelete(DeleteBehavior.Cascade);
                });
#pragma warning restore 612, 618
        }
    }
}
