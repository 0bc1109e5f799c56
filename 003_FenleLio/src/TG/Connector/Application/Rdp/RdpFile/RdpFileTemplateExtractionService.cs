/*
 * Implements an interface that declares no members, so the class has no body.
 */
namespace TG.Connector.Application.Rdp.RdpFile
{
    public class RdpFileTemplateExtractionService : IRdpFileTemplateExtractionService
    {
    }
}
