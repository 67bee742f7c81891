/*
 * Pairs a message text with a message type and the object the message refers to.
 */
using SharedComponents.Common.Enums;

namespace DataGenerator.Entities
{
    public class MessageEntity
    {
        public string Message { get; set; }
        public MessageType Type { get; set; }
        public object ObjectWithError { get; set; }
    }
}
