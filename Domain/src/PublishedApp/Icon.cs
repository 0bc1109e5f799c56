namespace Domain.PublishedApp
{
    /// <summary>
    /// An application's icon image, as the bytes of its file.
    /// </summary>
    public class Icon
    {
        public byte[] Data { get; set; }
    }
}
