/*
 * Hosts two WebSocket endpoints on localhost port 5987: /get-cert-info for choosing a certificate
 * and /sign-hash for signing.
 */
using EDOC.CA.Plugin.WebSocketServices.Behavior;
using log4net;
using WebSocketSharp.Server;
namespace EDOC.CA.Plugin.WebSocketServices
{
    public class EdocWebSockerServer
    {
        private static WebSocketServer wssv;
        public static void Init()
        {
            wssv = new WebSocketServer("ws://localhost:5987");
            wssv.AddWebSocketService<GetCertInfoBehavior>("/get-cert-info");
            wssv.AddWebSocketService<SignHashBehavior>("/sign-hash");
            wssv.Start();
        }
    }
}
