/*
 * Holds a payload together with its key and IV as strings.
 */
namespace Application.Dto
{
    public class HybridEncryptedData
    {
        public string Data { get; set; }
        public string Key { get; set; }
        public string Iv { get; set; }
    }
}
