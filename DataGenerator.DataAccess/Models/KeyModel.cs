/*
 * Base of every model. EF Core maps Id as the primary key by convention.
 */
namespace DataGenerator.DataAccess.Models
{
    public abstract class KeyModel
    {
        public int Id { get; set; }
    }
}
