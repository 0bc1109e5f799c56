namespace Application.Dto
{
    /// <summary>
    /// The id of the device that the signed-in user trusts, as the server keeps it.
    /// </summary>
    public class TrustedDeviceDto
    {
        public string DeviceId { get; set; }
    }
}
