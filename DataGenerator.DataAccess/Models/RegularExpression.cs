/*
 * A named, described pattern whose text is kept in Definition.
 */
namespace DataGenerator.DataAccess.Models
{
    public class RegularExpression : NameDescdModel
    {
        public string Definition { get; set; }
    }
}
