/*
 * EF Core migrations snapshot of the model that migrations were last generated from. It declares
 * five entity types with integer keys generated on insert, along with their scalar columns and
 * table names. It also records a one-to-many link from Dictionary to DictionaryValue with
 * cascading delete. When a new migration is added, EF compares this snapshot with the current
 * DbModel to work out the schema changes needed.
 */
using DataGenerator.DataAccess;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using System;

namespace DataGenerator.DataAccess.Migrations
{
    [DbContext(typeof(DbModel))]
    partial class DbModelModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// Entities are declared by their full type-name strings rather than CLR types, so the
        /// snapshot does not depend on the current model classes.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Records the tooling version the snapshot was produced with.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.0.0-preview2-25794");

            modelBuilder.Entity("DataLoaders.DataAccess.Models.CharacterSet", b =>
                {
                    // Marks Id as database-generated on insert, so an entity created with Id 0
                    // gets its key assigned when it is saved.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("AllowedCharacters");

                    b.Property<string>("Description");

                    b.Property<bool>("IsPredefined");

                    b.Property<string>("Name");

                    b.HasKey("Id");

                    b.ToTable("CharacterSets");
                });

            modelBuilder.Entity("DataLoaders.DataAccess.Models.Connection", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Configuration");

                    b.Property<string>("ConnectionString");

                    // Stored as a DateTime column.
                    b.Property<DateTime>("LastUsed");

                    b.Property<string>("Name");

                    b.HasKey("Id");

                    b.ToTable("Connections");
                });

            modelBuilder.Entity("DataLoaders.DataAccess.Models.Dictionary", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    // DataType is stored as an integer column.
                    b.Property<int>("DataType");

                    b.Property<string>("Description");

                    b.Property<string>("Group");

                    b.Property<bool>("IsPredefined");

                    b.Property<string>("Max");

                    b.Property<string>("Min");

                    b.Property<string>("Name");

                    b.HasKey("Id");

                    b.ToTable("Dictionaries");
                });

            modelBuilder.Entity("DataLoaders.DataAccess.Models.DictionaryValue", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Description");

                    b.Property<int>("IdDictionary");

                    b.Property<string>("Value");

                    b.HasKey("Id");

                    // Indexes the foreign key column used to look up a dictionary's values.
                    b.HasIndex("IdDictionary");

                    b.ToTable("DictionaryValues");
                });

            modelBuilder.Entity("DataLoaders.DataAccess.Models.RegularExpression", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Definition");

                    b.Property<string>("Description");

                    b.Property<bool>("IsPredefined");

                    b.Property<string>("Name");

                    b.HasKey("Id");

                    b.ToTable("RegularExpressions");
                });

            // A second block for the same entity declares only its relationship, after all the
            // entity columns are defined.
            modelBuilder.Entity("DataLoaders.DataAccess.Models.DictionaryValue", b =>
                {
                    // Each value has one Dictionary, and each dictionary has many Values through
                    // the IdDictionary key. Deleting a dictionary also deletes its values.
                    b.HasOne("DataLoaders.DataAccess.Models.Dictionary", "Dictionary")
                        .WithMany("Values")
                        .HasForeignKey("IdDictionary")
                        .OnDelete(DeleteBehavior.Cascade);
                });
#pragma warning restore 612, 618
        }
    }
}
