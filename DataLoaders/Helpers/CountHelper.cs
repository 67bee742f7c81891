/*
 * Holds a total element count alongside the list of countable entities still to process.
 */
using System.Collections.Generic;
using DataLoaders.Entities.Db;

namespace DataLoaders.Helpers
{
    public class CountHelper
    {
        public int AllElements { get; set; }
        public List<ICountableEntity> ElementsToProcess { get; set; } = new List<ICountableEntity>();
    }
}
