using EDOC.CA.Plugin.Models;
using log4net;
using Newtonsoft.Json;
using System;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace EDOC.CA.Plugin.WebSocketServices.Behavior
{
    public class BaseBehavior : WebSocketBehavior
    {
        protected ILog _logger = LogManager.GetLogger("Edoc.Ca.Plugin");
        protected override void OnError(ErrorEventArgs e)
        {
            this._logger.Error(e.Exception);
            var result = new BaseResponseDto { Status = StatusEnum.Error, Message = e.Message };
            this.Send(JsonConvert.SerializeObject(result));
        }
    }
}
