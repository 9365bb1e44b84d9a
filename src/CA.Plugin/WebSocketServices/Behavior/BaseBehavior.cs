using EDOC.CA.Plugin.Models;
using EDOC.CA.Plugin.Properties;
using log4net;
using Newtonsoft.Json;
using System;
using System.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace EDOC.CA.Plugin.WebSocketServices.Behavior
{
    public class BaseBehavior : WebSocketBehavior
    {
        protected ILog _logger = LogManager.GetLogger("Edoc.Ca.Plugin");

        public BaseBehavior()
        {
            // Set in the constructor so that every derived behavior checks the Origin header
            // during the handshake.
            OriginValidator = IsAllowedOrigin;
        }

        /// <summary>
        /// Errors are also sent to the client as an Error envelope, so the page still gets a reply.
        /// </summary>
        protected override void OnError(ErrorEventArgs e)
        {
            this._logger.Error(e.Exception);
            var result = new BaseResponseDto { Status = StatusEnum.Error, Message = e.Message };
            this.Send(JsonConvert.SerializeObject(result));
        }

        // A browser always sends the Origin of the page; only the pages listed in AllowedOrigins may use the certificates.
        // A program of this machine sends no Origin.
        private static bool IsAllowedOrigin(string origin)
        {
            return origin == null || Settings.Default.AllowedOrigins
                .Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Contains(origin, StringComparer.OrdinalIgnoreCase);
        }
    }
}
