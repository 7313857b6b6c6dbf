/*
 * Simple reply pairing a success flag with a message text.
 */
namespace MineVik.DataModel 
{
    public class RequestResponse
    {
        public string Message { get; set; }
        public bool Result { get; set; }
    }
}
