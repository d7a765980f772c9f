/*
 * Loads the hall. Init fires five HTTP requests keyed by user id and opens the hall panel without
 * waiting for them. Each result handler unwraps the common response through GetData, writes into
 * GameDataManager and raises loadedDataCount. The buttons open popups from the hall prefab folder,
 * hand off to other modules, or start a PVE or PVP match.
 */
using System;
using System.Collections.Generic;
using Game.Core.Canvas;
using Game.Core.Const;
using Game.Core.Download;
using Game.Core.GameData;
using Game.Core.Resource;
using Game.Core.Scene;
using Game.Core.XLua;
using Game.Module.Loading;
using Game.Module.Setting;
using LitJson;
using LogFramework;
using UnityEngine;

namespace Game.Module.Hall
{
    /// <summary>
    /// 大厅模块：请求大厅的五份数据，显示大厅面板，处理面板上的按钮
    /// </summary>
    public class HallModule : ModuleSingleton<HallModule>
    {
        //已经返回的大厅数据个数，到 5 时大厅面板填充自己
        public int loadedDataCount;

        public override void Init()
        {
            // Reset first so that each visit to the hall counts its responses from zero.
            loadedDataCount = 0;
            Singleton<LoadingModule>.Instance.Init();
            PostUserId(AppConst.Url_getUserInfo, UserInfoResult);
            PostUserId(AppConst.Url_getPersonas, PersonasResult);
            PostUserId(AppConst.Url_getWeapons, WeaponsResult);
            PostUserId(AppConst.Url_getSkills, SkillsResult);
            PostUserId(AppConst.Url_getTaskInfo, Singleton<TaskModule>.Instance.TaskResult);
            InitPanel("Prefabs/UI/Hall/HallPanel", UICanvasManager.PanelLayer.MainLayer);
        }

        void PostUserId(string url, Action<string> callback)
        {
            Dictionary<string, string> postDic = new Dictionary<string, string>();
            // The user id is sent as text in a form field.
            postDic.Add("user_id", Singleton<GameDataManager>.Instance.UserId + string.Empty);
            MonoSingleton<DownloadManager>.Instance.HttpPost(AppConst.OfficalServerIP + url, postDic, callback);
        }

        /// <summary>
        /// 取出返回的 data，失败时记日志返回 null
        /// </summary>
        public JsonData GetData(string _result)
        {
            try
            {
                JsonParent jsonParent = JsonMapper.ToObject<JsonParent>(_result);
                // Only the success code returns data. A server error or text that cannot be parsed
                // logs and returns null.
                if (jsonParent.code == ErrorConst.Success)
                {
                    return jsonParent.data;
                }
                LogController.LogError(this, "服务器返回错误 " + jsonParent.msg);
            }
            catch (Exception)
            {
                LogController.LogError(this, "连接失败 " + _result);
            }
            return null;
        }

        void UserInfoResult(string _result)
        {
            JsonData data = GetData(_result);
            if (data == null)
            {
                return;
            }
            GameDataManager gameData = Singleton<GameDataManager>.Instance;
            // These explicit JsonData casts throw if a field is missing or has another type, and
            // the exception is not caught here.
            gameData.UserName = (string)data["user_name"];
            gameData.UserImage = (string)data["user_image"];
            gameData.Gold = (int)data["user_gold"];
            gameData.Diamond = (int)data["user_diamonds"];
            gameData.UserLevel = (int)data["user_level"];
            gameData.NowExp = (int)data["now_exp"];
            gameData.UpgradeExp = (int)data["upgrade_exp"];
            gameData.WinTime = (int)data["win_time"];
            gameData.GameTime = (int)data["game_time"];
            gameData.PersonaId = (int)data["persona_id"];
            gameData.SkillId = (int)data["skill_id"];
            gameData.canSignIn = (bool)data["can_sign_in"];
            // Counted only after every field has been set.
            loadedDataCount++;
        }

        /// <summary>
        /// 用返回的一张表填充数据字典，成功后计数
        /// </summary>
        public void FillTable<TRow>(string _result, Dictionary<int, TRow> _dic, Func<TRow, int> _key)
        {
            JsonData data = GetData(_result);
            if (data == null)
            {
                return;
            }
            // Cleared only after a good response, so a failed request keeps the old rows. Rows are
            // re-serialised and mapped into TRow, and when two rows share a key the last one wins.
            _dic.Clear();
            foreach (TRow item in JsonMapper.ToObject<List<TRow>>(data.ToJson()))
            {
                _dic[_key(item)] = item;
            }
            loadedDataCount++;
        }

        void PersonasResult(string _result)
        {
            FillTable(_result, Singleton<GameDataManager>.Instance.personasDic, item => item.persona_id);
        }

        void WeaponsResult(string _result)
        {
            FillTable(_result, Singleton<GameDataManager>.Instance.weaponsDic, item => item.weapon_id);
        }

        void SkillsResult(string _result)
        {
            FillTable(_result, Singleton<GameDataManager>.Instance.skillDic, item => item.skill_id);
        }

        /// <summary>
        /// 打开一个大厅弹窗（Prefabs/UI/Hall/ 下）
        /// </summary>
        void ShowPopup(string name)
        {
            // popup starts as null on every call, so ShowPanel never receives an existing
            // instance.
            GameObject popup = null;
            Singleton<ResourcesManager>.Instance.LoadAsset("Prefabs/UI/Hall/" + name, (GameObject go) =>
            {
                Singleton<UICanvasManager>.Instance.ShowPanel(ref popup, go, UICanvasManager.PanelLayer.ViewLayer, UICanvasManager.PanelMode.Normal, false, false);
            });
        }

        public void BtnBagClick()
        {
            ShowPopup("BagPanel");
        }

        public void BtnSignInClick()
        {
            ShowPopup("SignInPanel");
        }

        public void BtnTaskClick()
        {
            Singleton<TaskModule>.Instance.CreatePanel();
        }

        public void BtnRankClick()
        {
            ShowPopup("RankPanel");
        }

        public void BtnSetClick()
        {
            Singleton<SettingModule>.Instance.CreatePanel();
        }

        public void BtnPVEGameClick()
        {
            Singleton<GameDataManager>.Instance.SetGameType(GameType.Game_PVE);
            // Sets the plain PVE type, unlike the matched-computer path, which uses PVE-like-PVP.
            AppSceneManager.Instance.EnterScene(SceneType.PVEGameScene, false);
        }

        public void ShowMatchPanel()
        {
            ShowPopup("MatchPanel");
        }

        public void PVP()
        {
            Singleton<HallProxy>.Instance.StartMatching();
        }

        public void GetVideoInfoResult(string _result)
        {
            JsonData data = GetData(_result);
            if (data == null)
            {
                return;
            }
            // Updates gold and diamonds from the reply and refreshes the top bar; the hall panel
            // must already exist.
            VideoObj obj = JsonMapper.ToObject<VideoObj>(data.ToJson());
            Singleton<GameDataManager>.Instance.Gold = obj.user_gold;
            Singleton<GameDataManager>.Instance.Diamond = obj.user_diamonds;
            panel.GetComponent<HallPanel>().SetTopInfo();
        }

        public void ChangePersonResult(string _result)
        {
            JsonData data = GetData(_result);
            if (data == null)
            {
                return;
            }
            // Only the persona id from the reply is applied.
            Singleton<GameDataManager>.Instance.PersonaId = (int)data["persona_id"];
        }
    }
}
