/*
 * Describes an enum: its entries, the file it came from, its namespace and name, and its resolved
 * Type, plus a flag for a failed load.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using SharedComponents.WpfEntities.Base;

namespace DataGenerator.Entities
{
    [DebuggerDisplay("{Name}")]
    public class EnumDetails : BaseWpfEntity
    {
        private List<EnumEntryDetail> _EnumEntries;
        public List<EnumEntryDetail> EnumEntries { get => _EnumEntries; set { _EnumEntries = value; OnPropertyChanged("EnumEntries"); } }
        public string FilePath { get; set; }
        public string Namespace { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// FailedToLoad and Type have internal setters, so only code inside this assembly can set
        /// them.
        /// </summary>
        public bool FailedToLoad { get; internal set; }
        public Type Type { get; internal set; }
    }
}
