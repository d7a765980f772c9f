/*
 * Hall-side network proxy that starts matchmaking over the game socket and stores the matched
 * person data when the server answers with success.
 */
using Game.Core.Const;
using Game.Core.GameData;
using Game.Core.Net;
using Game.GameModule;
using Game.Module.Login;
using LogFramework;
using Msg;
using UnityEngine;

namespace Game.Module.Hall
{
    /// <summary>
    /// 描述：大厅代理
    /// </summary>
    public class HallProxy : IProxy
    {
        public void ProxyAddListener()
        {

        }

        public void StartMatching()
        {
            StartMatchingReq req = new StartMatchingReq();
            req.UserId = Singleton<GameDataManager>.Instance.UserId;
            // The handler for reply command 5 is registered before request command 4 is sent, so
            // the response has a handler when it arrives.
            Singleton<GameSocket>.Instance.AddResponse(5, StartMatchResponse);
            Singleton<GameSocket>.Instance.Send(4, req);
        }

        void StartMatchResponse(ushort cmdID, GameResponse resp)
        {
            // Rejects any command other than 5 and logs an error.
            if (cmdID != 5)
            {
                LogController.LogError(this, "消息指令出错");
                return;
            }
            StartMatchingRes startMatchingRes = StartMatchingRes.Descriptor.Parser.ParseFrom(resp.ProtobufBody) as StartMatchingRes;
            LogController.Log(this, startMatchingRes.ToString(), ColorType.Yellow);
            // Person data is stored only when Code equals ErrorConst.Success. Any other code is
            // only logged.
            if (startMatchingRes.Code == ErrorConst.Success)
            {
                Singleton<GameModuleDataManager>.Instance.SetPersonData(startMatchingRes.IsComputer, startMatchingRes);
            }
        }

    }
}
