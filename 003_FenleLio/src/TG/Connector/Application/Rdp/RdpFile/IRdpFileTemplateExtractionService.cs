namespace TG.Connector.Application.Rdp.RdpFile
{
    /// <summary>
    /// Gives the Windows connector the template of the .rdp files it writes. The connector
    /// registers it; nothing here asks it for a template yet.
    /// </summary>
    public interface IRdpFileTemplateExtractionService
    {
    }
}
