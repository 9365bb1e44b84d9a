/*
 * Signing request: a base64 SHA-1 digest and the serial of the signing certificate.
 */
namespace EDOC.CA.Plugin.Models
{
    public class SignHashRequestDto
    {
        public string DataHash { get; set; }
        public string SerialNumber { get; set; }
    }
}
