/*
 * Describes one database object by server, database, schema, name, SQL Server type code and dates.
 * It builds bracketed names for keys and display from those fields. It also maps the type code
 * onto a DbSearchObject category. Each derived value is computed again on every read, so it
 * follows later property changes.
 */
using SharedComponents.Common.Enums;
using System;
using System.Diagnostics;

namespace SharedComponents.DataContainers.Common
{
    [DebuggerDisplay("{TypeDesc}|{Name}|{Id}")]
    public class DbObjectInfo
    {
        /// <summary>
        /// Brackets all four parts. Server S, DatabaseName D, SchemaName dbo and Name T give
        /// [S].[D].[dbo].[T], and a null part becomes empty brackets.
        /// </summary>
        public string FullDbKey => "[" + Server + "].[" + DatabaseName + "].[" + SchemaName + "].[" + Name + "]";
        /// <summary>
        /// Falls back to the schema name when Name is null or empty, so an object without a name
        /// still shows text.
        /// </summary>
        public string DisplayName => string.IsNullOrEmpty(Name) ? SchemaName : Name;

        // [shema].[object]
        // [shema].[parent].[object]

        //Name and schema are combined to display in GUI
        public string FullName => string.IsNullOrEmpty(Name) ? SchemaName :
                    ParentId > 0
                    ? $"[{SchemaName}].[{ParentId}].[{Name}]"
                    : $"[{SchemaName}].[{Name}]";

        public int Id { get; set; }

        public string Name { get; set; }
        public string Server { get; set; }
        public string DatabaseName { get; set; }
        public int DatabaseId { get; set; }
        public string SchemaName { get; set; }
        public string Type { get; set; }
        public string TypeDesc { get; set; }
        public int? SchemaId { get; set; }

        /// <summary>
        /// Table or View ID for Columns, Constraints and Indexes
        /// </summary>
        public int? ParentId { get; set; }

        public DateTime? CreateDate { get; set; }
        public DateTime? ModifyDate { get; set; }

        /// <summary>
        /// Definition from system table - may be removed if proper one is loaded by procedure
        /// </summary>
        public string TempSearchDefinition { get; set; }

        public DbSearchObject SearchType
        {
            get
            {
                // Trim removes padding such as trailing spaces from the code before matching. A
                // null Type throws NullReferenceException here.
                switch (Type.Trim())
                {
                    case "C": return DbSearchObject.CheckC;
                    case "D": return DbSearchObject.DefaultC;
                    case "F": return DbSearchObject.FK;

                    // Scalar, CLR scalar, CLR table-valued, inline table-valued and table-valued
                    // function codes all map to Function.
                    case "FN":
                    case "FS":
                    case "FT":
                    case "IF":
                    case "TF": return DbSearchObject.Function;

                    // SQL, CLR and extended procedure codes all count as stored procedures.
                    case "P":
                    case "PC":
                    case "X": return DbSearchObject.StorProc;

                    case "PK": return DbSearchObject.PK;
                    case "SN": return DbSearchObject.Synonym;

                    case "TA":
                    case "TR": return DbSearchObject.Trigger;

                    // Table types, internal tables and user tables are all grouped as Table.
                    case "TT":
                    case "IT":
                    case "U": return DbSearchObject.Table;

                    case "UQ": return DbSearchObject.UniqueC;
                    case "V": return DbSearchObject.View;
                    default: return DbSearchObject.Other;
                }
            }
        }
    }
}
