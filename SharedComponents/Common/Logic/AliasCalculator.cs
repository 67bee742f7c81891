using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SharedComponents.Common.Logic
{
    /// <summary>
    /// Gives tables short aliases (initials of the name), unique within one script
    /// </summary>
    public class AliasCalculator
    {
        private readonly Dictionary<string, int> _usedAliases = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        public string CalculateAlias(TableWpfEntity table, string prefix)
        {
            string name = table.Name;
            // Keeps the first character, capitals and characters after '_', then drops the
            // underscores: "Order_details" gives "OD".
            string alias = prefix + new string(name.Where((c, i) => c != '_' && (i == 0 || char.IsUpper(c) || name[i - 1] == '_')).ToArray()).ToUpperInvariant();
            _usedAliases.TryGetValue(alias, out int count);
            _usedAliases[alias] = count + 1;
            // Counts are kept per alias, ignoring case: "OD", then "OD1", "OD2".
            return count == 0 ? alias : alias + count;
        }
    }
}
