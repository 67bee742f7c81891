/*
 * Describes a view with its definition text, referenced tables, output columns and an optional row
 * count. The constructor starts both collections empty.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;
using SharedComponents.Common.Helpers;
using SharedComponents.Interfaces;

namespace DataLoaders.Entities.Db
{
    [DebuggerDisplay("{FullName}")]
    public class ViewEntity : ICountableEntity, INameDbEntity
    {
        public ViewEntity()
        {
            Tables = new Dictionary<string, ViewTableEntity>();
            OutputColumnns = new List<ColumnEntity>();
        }

        public string Schema { get; set; }

        /// <summary>
        /// Recomputed from Schema and Name on each read and left out of JSON.
        /// </summary>
        [JsonIgnore]
        public string FullName => SharedHelper.GetFullName(Schema, Name);
        public string Name { get; set; }
        public Dictionary<string, ViewTableEntity> Tables { get; set; }
        public long? NumberOfExistingRows { get; set; }
        public string Definition { get; set; }
        public List<ColumnEntity> OutputColumnns { get; set; }
    }
}
