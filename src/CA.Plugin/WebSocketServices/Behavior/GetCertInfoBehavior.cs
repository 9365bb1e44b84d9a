/*
 * Answers any message on its endpoint, ignoring the content. The user picks one time-valid
 * certificate from the current user's personal store in a Windows dialog. The JSON reply's Data
 * then holds that certificate's serial, names, validity dates and base64 DER bytes. Origin checks
 * and socket-error replies come from BaseBehavior.
 */
using EDOC.CA.Plugin.Models;
using log4net;
using Newtonsoft.Json;
using System;
using System.Security.Cryptography.X509Certificates;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace EDOC.CA.Plugin.WebSocketServices.Behavior
{
    public class GetCertInfoBehavior : BaseBehavior
    {
        protected override void OnMessage(MessageEventArgs e)
        {
            // Only the user store is listed here, while signing also searches the machine store.
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.OpenExistingOnly);
            // Passing false keeps certificates whatever their chain status, so only the time
            // window filters them.
            X509Certificate2Collection validCertificates = store.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
            // The dialog blocks this handler until it closes, and a cancelled or empty selection
            // takes the error branch.
            X509Certificate2Collection selectedCertificates = X509Certificate2UI.SelectFromCollection(validCertificates, "Danh sách chứng thư số", "Chọn chứng thư số của bạn", X509SelectionFlag.SingleSelection);

            var response = new BaseResponseDto<CertificateInfoDto>();
            if (selectedCertificates != null && selectedCertificates.Count > 0)
            {
                try
                {
                    X509Certificate2 cert = selectedCertificates[0];
                    // SubjectCN and IssuerCN receive the full distinguished names, and both dates
                    // are written day/month/year.
                    var data = new CertificateInfoDto
                    {
                        SubjectCN = cert.Subject,
                        IssuerCN = cert.Issuer,
                        Serial = cert.SerialNumber,
                        NotAfter = cert.NotAfter.ToString("dd/MM/yyyy"),
                        NotBefore = cert.NotBefore.ToString("dd/MM/yyyy"),
                        Base64 = System.Convert.ToBase64String(cert.Export(X509ContentType.Cert))
                    };
                    response.Status = StatusEnum.Success;
                    response.Message = "Lấy CTS thành công";
                    response.Data = data;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                    response.Status = StatusEnum.Error;
                    response.Message = ex.Message;
                }
            }
            else
            {
                response.Status = StatusEnum.Error;
                response.Message = "Không lấy được thông tin chứng thư số.";
            }

            // A single reply is sent per message, success or error.
            Send(JsonConvert.SerializeObject(response));
        }
    }
}
