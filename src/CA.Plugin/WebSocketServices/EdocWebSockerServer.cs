using EDOC.CA.Plugin.Properties;
using EDOC.CA.Plugin.WebSocketServices.Behavior;
using log4net;
using System;
using System.Linq;
using WebSocketSharp.Server;
namespace EDOC.CA.Plugin.WebSocketServices
{
    public class EdocWebSockerServer
    {
        private static WebSocketServer wssv;
        public static void Init()
        {
            wssv = new WebSocketServer("ws://localhost:5987");
            wssv.AddWebSocketService<GetCertInfoBehavior>("/get-cert-info", behavior => behavior.OriginValidator = IsAllowedOrigin);
            wssv.AddWebSocketService<SignHashBehavior>("/sign-hash", behavior => behavior.OriginValidator = IsAllowedOrigin);
            wssv.Start();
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
