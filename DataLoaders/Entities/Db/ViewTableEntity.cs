/*
 * Records one table a view reads from, with bracketed name forms for display. Alias starts empty,
 * so the alias form falls back to the plain name.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;
using SharedComponents.Common.Helpers;

namespace DataLoaders.Entities.Db
{
    [DebuggerDisplay("{DebuggerDisplay}")]
    public class ViewTableEntity
    {
        public ViewTableEntity()
        {
            Columns = new List<string>();
            Alias = string.Empty;
        }

        /// <summary>
        /// A private property that the DebuggerDisplay attribute binds to, so the debugger shows
        /// the alias form.
        /// </summary>
        [JsonIgnore]
        // ReSharper disable once UnusedMember.Local
        private string DebuggerDisplay => FullNameWithAlias;

        public string Table { get; set; }
        public string Schema { get; set; }
        public string DataBase { get; set; }
        public string Alias { get; set; }


        public List<string> Columns { get; set; }

        [JsonIgnore]
        public string FullName => $"[{DataBase}].[{Schema}].[{Table}]";

        [JsonIgnore]
        public string FullNameWithoutDb => $"[{Schema}].[{Table}]";

        /// <summary>
        /// With DataBase Db, Schema dbo, Table T and Alias t, this gives [Db].[dbo].[T] AS [t]. A
        /// null or empty Alias gives [Db].[dbo].[T].
        /// </summary>
        [JsonIgnore]
        public string FullNameWithAlias => string.IsNullOrEmpty(Alias) ? FullName : $"{FullName} AS [{Alias}]";
        public string DefinedValues { get; set; }
        public string ArgSeek { get; set; }
        public string ArgWhere { get; set; }
    }
}
