/*
 * Adds a database and an untyped initialization parameter to the name-checking base entity.
 */
using SharedComponents.WpfEntities.Base;

namespace SharedComponents.WpfEntities
{
    public class DataGeneratorWpfEntity : CheckNameWpfEntity
    {
        public DatabaseWpfEntity DataBase { get; set; }

        public object InitializationParameter { get; set; }


    }
}
