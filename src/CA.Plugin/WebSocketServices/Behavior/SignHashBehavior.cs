/*
 * Handles a signing request. The message text is parsed as SignHashRequestDto JSON and the hash is
 * signed through Utils.GetSignatureBase64. A BaseResponseDto<string> carrying the base64 signature
 * or the error message is sent back.
 */
using EDOC.CA.Plugin.Common;
using EDOC.CA.Plugin.Models;
using Newtonsoft.Json;
using System;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace EDOC.CA.Plugin.WebSocketServices.Behavior
{
    public class SignHashBehavior : BaseBehavior
    {
        protected override void OnMessage(MessageEventArgs e)
        {
            var response = new BaseResponseDto<string>();

            try
            {
                var dataText = e.Data;
                // An empty or null message becomes an error reply before any parsing.
                if (string.IsNullOrEmpty(dataText))
                {
                    throw new Exception("Dữ liệu đầu vào không được để trống.");
                }

                // Any failure, such as bad JSON, an unfound certificate or a rejected key, lands
                // in the catch, so the client still gets one reply.
                var request = JsonConvert.DeserializeObject<SignHashRequestDto>(dataText);
                var signBase64 = Utils.GetSignatureBase64(request);

                response.Data = signBase64;

                response.Status = StatusEnum.Success;
                response.Message = "Lấy chữ ký thành công";
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                response.Status = StatusEnum.Error;
                response.Message = ex.Message;
            }

            this.Send(JsonConvert.SerializeObject(response));
        }
    }
}
