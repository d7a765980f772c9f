/*
 * Logs in by posting the device's unique identifier and parsing the JSON reply. On success it
 * stores the user id, the new-user flag and the server address, then calls _onLogin. A non-success
 * code or any parse or cast error instead logs, shows a two-second tip and returns without the
 * callback.
 */
using System;
using System.Collections.Generic;
using Game.Core.Const;
using Game.Core.Download;
using Game.Core.GameData;
using Game.Core.PopupMessage;
using LitJson;
using LogFramework;
using UnityEngine;

namespace Game.Module.Login
{
    /// <summary>
    /// 登录：用设备号登录，记下用户和长连接的地址
    /// </summary>
    public class LoginModule : Singleton<LoginModule>
    {
        public string ServerIPFromHttp;
        public int ServerPort;

        public void Login(Action _onLogin)
        {
            Dictionary<string, string> postDic = new Dictionary<string, string>();
            postDic.Add("device_id", SystemInfo.deviceUniqueIdentifier);
            MonoSingleton<DownloadManager>.Instance.HttpPost(AppConst.OfficalServerIP + AppConst.Url_login, postDic, (string _result) =>
            {
                try
                {
                    JsonParent jsonParent = JsonMapper.ToObject<JsonParent>(_result);
                    if (jsonParent.code != ErrorConst.Success)
                    {
                        LogController.LogError(this, "登录失败 " + jsonParent.msg);
                        Singleton<PopupMessageManager>.Instance.ShowTip("登录失败", TipPosition.Middle, 2f);
                        return;
                    }
                    // user_id goes through ToString and long.Parse, so it reads whether the JSON
                    // held it as an int or a long.
                    Singleton<GameDataManager>.Instance.UserId = long.Parse(jsonParent.data["user_id"].ToString());
                    Singleton<GameDataManager>.Instance.IsNewUser = (bool)jsonParent.data["is_new_user"];
                    ServerIPFromHttp = (string)jsonParent.data["server_ip"];
                    // Fields are set one by one, so a bad later key lands in the catch with the
                    // earlier values already changed.
                    ServerPort = (int)jsonParent.data["server_port"];
                }
                catch (Exception e)
                {
                    LogController.LogError(this, "登录失败 " + _result + " " + e.Message);
                    Singleton<PopupMessageManager>.Instance.ShowTip("连接失败", TipPosition.Middle, 2f);
                    return;
                }
                // This call is outside the try, so an exception thrown by the callback is not
                // caught or reported as a login failure.
                _onLogin();
            });
        }
    }
}
