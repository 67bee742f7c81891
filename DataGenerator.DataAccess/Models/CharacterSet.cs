/*
 * A named, described set of characters, stored as one string of allowed characters.
 */
namespace DataGenerator.DataAccess.Models
{
    public class CharacterSet : NameDescdModel
    {
        public string AllowedCharacters { get; set; }
    }
}
