/*
 * Holds one loaded database's schema: tables and views keyed by string, plus foreign keys,
 * schemas, synonyms and a map of all objects, along with connection details and size. The
 * constructor starts every collection empty so callers can add to them without null checks.
 * ClearNumberOfExistingRows walks the table and view maps to reset their row counts.
 */
using SharedComponents.WpfEntities.Base;
using System;
using System.Collections.Generic;

namespace SharedComponents.WpfEntities
{
    [System.Diagnostics.DebuggerDisplay("{Name}")]
    public class DatabaseWpfEntity : BaseWpfEntity
    {
        public DatabaseWpfEntity()
        {
            this.Synonyms = new List<SynonymWpfEntity>();
            this.AllDbObjects = new Dictionary<string, SharedComponents.DataContainers.Common.DbObjectInfo>();
            Tables = new Dictionary<string, TableWpfEntity>();
            ForeignKeys = new List<ForeignKeyWpfEntity>();
            Views = new Dictionary<string, ViewWpfEntity>();
            Schemas = new List<SchemaWpfEntity>();
        }

        DateTime _LoadDate;
        /// <summary>
        /// Only LoadDate raises a change notification; the other properties change without telling
        /// bindings.
        /// </summary>
        public DateTime LoadDate
        {
            get { return _LoadDate; }
            set { _LoadDate = value; OnPropertyChanged("LoadDate"); }
        }

        public string ConnectionString { get; set; }

        public string Name { get; set; }

        public string Server { get; set; }

        public int Id { get; set; }

        public bool MissingIndexStatsPersmissions { get; set; }

        public Dictionary<string, TableWpfEntity> Tables { get; set; }

        public Dictionary<string, ViewWpfEntity> Views { get; set; }

        public List<ForeignKeyWpfEntity> ForeignKeys { get; set; }

        public List<SchemaWpfEntity> Schemas { get; set; }

        public Dictionary<string, SharedComponents.DataContainers.Common.DbObjectInfo> AllDbObjects { get; set; }

        public List<SynonymWpfEntity> Synonyms { get; set; }

        public decimal? Size { get; set; }

        /// <summary>
        /// Sets every table and view row count to null, which marks the count as unknown. Tables
        /// and Views must be non-null, as the constructor leaves them.
        /// </summary>
        public void ClearNumberOfExistingRows()
        {
            foreach (var table in Tables.Values)
                table.NumberOfExistingRows = null;

            foreach (var view in Views.Values)
                view.NumberOfExistingRows = null;
        }

    }
}
