/*
 * Holds the table and view lists that make up one database's schema for comparison.
 */
using DataLoaders.SchemaComparison;
using System.Collections.Generic;

namespace DataLoaders.SchemaComparison
{
    public class CompareDatabase
    {
        public List<CompareTable> Tables { get; set; }

        public List<CompareView> Views { get; set; }
    }
}
