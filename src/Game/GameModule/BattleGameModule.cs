/*
 * Shared match logic for the computer and online battle modes. Index 0 of allPersons is the local
 * player and attackIndex is the side attacking this turn, so 1 - attackIndex is always the
 * defender. LoadBattle builds the HP panel, scenery, both players and the camera follow. EndGame
 * plays the result, reports it over HTTP and shows the end panel when the reply arrives.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Game.Core.Canvas;
using Game.Core.Const;
using Game.Core.Download;
using Game.Core.Event;
using Game.Core.GameData;
using Game.Core.Music;
using Game.Core.PopupMessage;
using Game.Core.Resource;
using Game.Module.Player;
using LitJson;
using LogFramework;
using UnityEngine;
using welvabex;

namespace Game.GameModule
{
    /// <summary>
    /// 人机和联网对战共用：对战界面、场景和两个玩家（自己在 0 号位），血条，结算
    /// </summary>
    public abstract class BattleGameModule<T> : GameModuleSingleton<T> where T : BattleGameModule<T>, new()
    {
        //当前攻击方的位置
        protected int attackIndex;

        protected BattleGameModule()
        {
            // Never unregistered here, so OnSceneExit runs on every scene exit, battle or not.
            EventBus.Instance.Register(EventID.SceneExit, OnSceneExit);
        }

        /// <summary>
        /// 加载对战界面、场景和两个玩家，userId 为 _leftUserId 的站左边；panel 留给结算界面
        /// </summary>
        protected void LoadBattle(long _leftUserId)
        {
            // Restores the battle value of the shared limit that each mode overwrites.
            AppConst.ArrowXMax = AppConst.ArrowXMaxBattle;
            ResourcesManager.Instance.LoadAsset("Prefabs/UI/Game/GameHpPanel", go =>
            {
                GameObject hpPanel = null;
                UICanvasManager.Instance.ShowPanel(ref hpPanel, go, UICanvasManager.PanelLayer.MainLayer,
                    UICanvasManager.PanelMode.Normal, false, false);
                // LoadAsset runs this callback before returning, so myGameHpPanel is set by the
                // time LoadBattle ends.
                myGameHpPanel = hpPanel.GetComponent<GameHpPanel>();
            });
            foreach (var _scene in new[] { "Scene_0", "Scene_0_1", "Scene_0_2" })
            {
                ResourcesManager.Instance.LoadAsset("Prefabs/Scene/" + _scene, go => Instantiate(go));
            }
            player_gs = new GameObject[2];
            players = new PlayerRigController[2];
            player_rs = new PlayerRotate[2];
            for (var i = 0; i < 2; i++)
            {
                var person = GameModuleDataManager.Instance.allPersons[i];
                // personasDic must contain both players' persona ids, or this lookup throws.
                ResourcesManager.Instance.LoadAsset("Prefabs/Players/" + GameDataManager.Instance.personasDic[person.userPersonId].persona_file, go =>
                {
                    // The lambda reads the loop variable i, which gives the right slot only
                    // because the callback runs immediately inside LoadAsset.
                    player_gs[i] = Instantiate(go);
                    players[i] = player_gs[i].GetComponent<PlayerRigController>();
                    player_rs[i] = player_gs[i].GetComponent<PlayerRotate>();
                });
                // Relies on the callback above having filled players[i]; the player whose userId
                // equals _leftUserId is told it stands on the left.
                players[i].SetMyDate(person.userId == _leftUserId, person);
            }
            // CameraFollow is added to the object named Main Camera, while mainCamera comes from
            // Camera.main, which looks up the MainCamera tag.
            myCameraFollow = GameObject.Find("Main Camera").AddComponent<CameraFollow>();
            mainCamera = Camera.main;
            ShowChatToastPanel();
        }

        //界面上显示这一回合：对手的距离、攻击方和风、自己回合的按钮、自己的武器
        protected void ShowTurn(int _def)
        {
            // _def is the defender's index, and the distance is truncated, so 17.8 shows as 17.
            myGameHpPanel.SetMeter(_def, (int)PlayerDistance());
            myGameHpPanel.ShowCurPlayer(GameModuleDataManager.Instance.allPersons[attackIndex].userName, wind_type);
            // Round and action buttons turn on only when the local player, index 0, is attacking.
            myGameHpPanel.SetRound(attackIndex == 0);
            myGameHpPanel.ShowWeaponBtn(attackIndex == 0);
            myGameHpPanel.ShowSkillBtn(attackIndex == 0);
            myGameHpPanel.ChangeWeaponResult(GameModuleDataManager.Instance.allPersons[0].useWeaponId);
        }

        protected void ShowHp(int _index)
        {
            // The 1f factor keeps the division fractional: Hp 30 of MaxHp 120 gives 0.25.
            myGameHpPanel.HpChange(_index, players[_index].myPlayerInfo.Hp * 1f / players[_index].myPlayerInfo.MaxHp);
        }

        public override void WeaponExplode(Vector3 _pos, int _weaponId)
        {
            // Explosions and lasers always land on the defender.
            players[1 - attackIndex].WhenExplode(_pos, _weaponId);
        }

        public override void WeaponLaser(Vector3 _pos, int _weaponId)
        {
            players[1 - attackIndex].WhenLaser(_pos, _weaponId);
        }

        public override void HideAngle()
        {
            myGameHpPanel.HideAngle();
            myGameHpPanel.HideWeapon();
        }

        public override bool IsLeft()
        {
            return players[attackIndex].IsLeft;
        }

        public override void ShowMyMeter()
        {
            myGameHpPanel.SetMeter(1 - attackIndex, (int)PlayerDistance());
        }

        public override void HideMeter()
        {
            myGameHpPanel.HideMeters();
        }

        public override void ShowRound(bool _active)
        {
        }

        public override List<int> CurPlayerWeapons()
        {
            var _res = new List<int>();
            var _person = GameDataManager.Instance.CurPerson();
            foreach (var _weapon in new[] { _person.main_weapon_id, _person.other_weapon_a_id, _person.other_weapon_b_id })
            {
                // Zero marks an empty slot and Contains drops repeats, so slots 3, 5, 3 give [3,
                // 5].
                if (_weapon != 0 && !_res.Contains(_weapon))
                {
                    _res.Add(_weapon);
                }
            }
            // 只列出可以换的武器
            _res.Remove(GameModuleDataManager.Instance.allPersons[0].useWeaponId);
            // With weapon 5 in use, [3, 5] becomes [3]; Remove does nothing if the weapon in use
            // is not in the list.
            return _res;
        }

        /// <summary>
        /// 比赛结束：赢的一方播放胜利动画，播放音效和广告，上报结果
        /// </summary>
        protected void EndGame(bool _isWin, string _gameType)
        {
            curGameState = GameState.Game_End;
            EventBus.Instance.Post(EventID.CloseGameTime);
            isWin = _isWin;
            LogController.LogWorning(this, "游戏结束 胜利:" + isWin);
            // Index 0 is the local player, so a win animates the local player and a loss animates
            // the opponent.
            players[isWin ? 0 : 1].PlayOneAnim(AnimationName.AnimName_Win);
            MusicManager.Instance.PlayFxSound(isWin ? "Audios/FxSounds/win" : "Audios/FxSounds/lose");
            // The base class receives 1 for a win and 0 for a loss.
            base.GameOver(isWin ? 1 : 0);
            PostGameResult(_gameType);
        }

        //上报对战结果，返回后显示结算界面
        private void PostGameResult(string _gameType)
        {
            var formData = new Dictionary<string, string>();
            formData.Add("user_id", GameDataManager.Instance.UserId.ToString());
            formData.Add("game_type", _gameType);
            // bool.ToString gives True or False, so is_win is sent as that text.
            formData.Add("is_win", isWin.ToString());
            // The reply reaches GetGameResult later, on the main thread, through
            // DownloadManager.Update.
            DownloadManager.Instance.HttpPost(AppConst.OfficalServerIP + AppConst.Url_sendTaskInfo, formData, GetGameResult);
        }

        private void GetGameResult(string _result)
        {
            try
            {
                // An "error: ..." string from HttpPost is not JSON, so parsing throws and the
                // catch shows the connection tip.
                JsonParent _jsonParent = JsonMapper.ToObject<JsonParent>(_result);
                if (_jsonParent.code == 0)
                {
                    // data is written back to JSON and mapped onto GameResultObj; the end panel is
                    // shown only on this path.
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

        private void OnSceneExit(EventParameters param)
        {
            // KillAll(false) kills every running tween in the game without completing it, so
            // OnComplete callbacks such as panel closes do not run.
            DOTween.KillAll(false);
            LyAds.closeAllBannerAd();
        }
    }
}
