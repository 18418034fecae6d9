namespace GarsaNex.CloudTemplate
{
    /// <summary>
    /// One comment of the community page. Level 0 starts a thread; the replies that follow it
    /// have a higher level.
    /// </summary>
    public class Comment
    {
        public int Level { get; set; }
        public int Id { get; set; }
        public string Photo { get; set; }
        public string User { get; set; }
        public string Date { get; set; }
        public string Content { get; set; }
    }
}
