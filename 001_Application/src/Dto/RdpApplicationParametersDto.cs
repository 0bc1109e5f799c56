/*
 * Holds an application path and its command-line parameters as two strings.
 */
namespace Application.Dto
{
    public class RdpApplicationParametersDto
    {
        public string ApplicationPath { get; set; }
        public string ApplicationCmdParams { get; set; }
    }
}
