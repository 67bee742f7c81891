/*
 * Adds a Name string to the inherited integer Id key.
 */
namespace DataGenerator.DataAccess.Models
{
    public abstract class NameModel : KeyModel
    {
        public string Name { get; set; }
    }
}
