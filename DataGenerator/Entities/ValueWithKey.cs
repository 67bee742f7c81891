/*
 * Pairs a string value with a key.
 */
namespace DataGenerator.Entities
{
    public class ValueWithKey
    {
        /// <summary>
        /// Both properties start equal. For example, new ValueWithKey("A") gives Key "A" and Value
        /// "A", and after that the two can be changed separately.
        /// </summary>
        public ValueWithKey(string newValue)
        {
            Value = newValue;
            Key = newValue;
        }

        public string Value { get; set; }
        public string Key { get; set; }
    }
}
