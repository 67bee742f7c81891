/*
 * Collects suspected columns under one comparison name, seeded by the first suspect, and shows
 * which real column names fell into the group.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace DataGenerator.Entities
{
    [DebuggerDisplay("{CompareName}|{Columns.Count}")]
    public class SuspectsGroup
    {
        public SuspectsGroup(SuspectedColumn suspect)
        {
            CompareName = suspect.CompareName;
            Columns = new List<SuspectedColumn>() { suspect };
        }

        /// <summary>
        /// Joins the distinct column names. If they equal the comparison name, that name alone is
        /// returned. For example, compare "custid" with columns CustId and Cust_Id gives "custid
        /// (CustId, Cust_Id)".
        /// </summary>
        public string MatchedNames
        {
            get
            {
                var str = string.Join(", ", Columns.Select(x => x.Column.Name).Distinct());
                if(str == CompareName)
                {
                    return CompareName;
                }
                return $"{CompareName} ({str})";
            }
        }

        public string CompareName { get; private set; }
        public List<SuspectedColumn> Columns { get; set; }
    }
}
