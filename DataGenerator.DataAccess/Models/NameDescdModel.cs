/*
 * Adds a free-text Description on top of the inherited Name and Id.
 */
namespace DataGenerator.DataAccess.Models
{
    public abstract class NameDescdModel : NameModel
    {
        public string Description { get; set; }
    }
}
