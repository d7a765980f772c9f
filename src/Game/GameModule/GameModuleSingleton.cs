using System;
using System.Collections.Generic;
using Game.Core.Const;
using Game.Core.Download;
using Game.Core.GameData;
using Game.Core.PopupMessage;
using LitJson;
using LogFramework;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Game.GameModule
{
    /// <summary>
    /// 比赛模块单例
    /// </summary>
    public abstract class GameModuleSingleton<T> : GameModuleBase where T : GameModuleSingleton<T>, new()
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new T();
                }
                return instance;
            }
        }

        protected static TObject Instantiate<TObject>(TObject original) where TObject : Object
        {
            return Object.Instantiate(original);
        }

        protected static TObject Instantiate<TObject>(TObject original, Vector3 position, Quaternion rotation) where TObject : Object
        {
            return Object.Instantiate(original, position, rotation);
        }

        protected static void Destroy(Object obj)
        {
            Object.Destroy(obj);
        }

        //上报对战结果，返回后显示结算界面
        protected void PostGameResult(string _gameType)
        {
            var formData = new Dictionary<string, string>();
            formData.Add("user_id", GameDataManager.Instance.UserId.ToString());
            formData.Add("game_type", _gameType);
            formData.Add("is_win", isWin.ToString());
            DownloadManager.Instance.HttpPost(AppConst.OfficalServerIP + AppConst.Url_sendTaskInfo, formData, GetGameResult);
        }

        private void GetGameResult(string _result)
        {
            try
            {
                JsonParent _jsonParent = JsonMapper.ToObject<JsonParent>(_result);
                if (_jsonParent.code == 0)
                {
                    myResult = JsonMapper.ToObject<GameResultObj>(_jsonParent.data.ToJson());
                    ShowGameEndPanel();
                }
                else
                {
                    PopupMessageManager.Instance.ShowTip("获取服务器数据失败", TipPosition.Middle, 0.5f);
                }
            }
            catch (Exception ex)
            {
                LogController.LogWorning(this, "连接失败" + ex);
                PopupMessageManager.Instance.ShowTip("连接失败", TipPosition.Middle, 0.5f);
            }
        }
    }
}
