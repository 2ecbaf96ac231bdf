namespace NIDV.Infrastructure
{
    /// <summary>
    /// What a message popup shows: the message, an optional error text and the kind of result.
    /// </summary>
    public class MessageResponse
    {
        public enum ReturnType
        {
            ERROR,
            WARNING,
            DONE
        }

        public string Message { get; set; }

        public string ErrorMessage { get; set; }

        public ReturnType Result { get; set; }
    }
}
