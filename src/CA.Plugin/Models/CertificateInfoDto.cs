/*
 * Certificate details sent to the client: the dates are preformatted strings and Base64 holds the
 * DER-encoded certificate.
 */
namespace EDOC.CA.Plugin.Models
{
    class CertificateInfoDto
    {
        public string Serial { get; set; }
        public string Base64 { get; set; }
        public string SubjectCN { get; set; }
        public string IssuerCN { get; set; }
        public string NotBefore { get; set; }
        public string NotAfter { get; set; }
       
    }
}
