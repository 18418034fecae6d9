/*
 * Holds an id paired with an IP string, both settable.
 */
namespace GarsaNex.CloudTemplate
{
    public class LikeRecord
    {
        public string Id { get; set; }
        public string Ip { get; set; }
    }
}
