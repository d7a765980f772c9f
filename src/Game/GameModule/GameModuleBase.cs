/*
 * Abstract base for a two-player, turn-based shooting match. It holds the per-match state that
 * subclasses share: round, hit and miss streaks, wind, the attacking user, the split-weapon count
 * and leftover arrows. It also provides shared logic for wind, cleanup, ads and chat, plus many
 * empty virtual hooks that subclasses override. ShowScene has to run first, because it resets the
 * counters and creates the list of arrows left on the ground. Chat panels are loaded lazily and
 * kept in private fields.
 */
using System.Collections.Generic;
using LogFramework;
using UnityEngine;
using Game.Core.Canvas;
using Game.Core.Resource;
using Game.Core.Const;
using Game.Core.Event;
using Game.Core.Config.TableData;
using Game.Core.GameData;
using Game.Module.Player;
using welvabex;

namespace Game.GameModule
{
    public abstract class GameModuleBase
    {
        public GameState curGameState = GameState.Game_Normal;

        protected GameObject[] player_gs;
        protected Module.Player.PlayerRigController[] players;
        protected Module.Player.PlayerRotate[] player_rs;
        protected CameraFollow myCameraFollow;
        protected GameObject panel;
        public GameHpPanel myGameHpPanel;
        protected GameObject relivePanel;
        public int round = 0;

        /// <summary>
        /// Wind strengths indexed by the absolute value of wind_type, so wind_type must stay within
        /// -4..4; AfterWind takes the direction from its sign.
        /// </summary>
        public float[] Winds = new float[] { 0, 2, 5, 8, 11 };
        public float ShowAngle;
        public float ShowForce;
        public long AttackUserId;
        public Vector3 anOtherPlayerPos;
        public Vector3 OnePlayerPos;
        //发射武器停下时候的坐标
        public Vector3 OnePlayerWeaponPos;
        protected Camera mainCamera;

        public int wind_type;
        private bool useWeaponSkill;
        /// <summary>
        /// Number of weapon pieces still in play for the current shot. WeaponSplit adds to it,
        /// CollectWeapon removes one at a time down to zero, and ClearWeaponSplit resets it.
        /// </summary>
        public int splitNum;
        protected bool isFirstShoot = true;
        public bool attacking;

        public PlayerArrow curArrow;

        public bool isWin;
        public GameResultObj myResult;

        public int headNum = 0;
        //自己是否复活
        public bool isRelive = false;
        //场景内的残留武器
        protected List<PlayerArrow> groundArrows;
        //连续命中次数
        public int headContinues = 0;
        //连续未命中次数
        public int missContinues = 0;
        //连续悬崖
        public int cliff_num = 0;
        //防护罩
        protected bool[] attackSheilds;


        protected GameModuleBase() { }
        
        #region 基础方法
        /// <summary>
        /// Subclasses call this before building their scene. After it, attackSheilds holds two
        /// false flags and groundArrows is a new empty list. The banner analytics event is counted
        /// only when the ad callback reports success.
        /// </summary>
        public virtual void ShowScene()
        {
            round = 0;
            headNum = 0;
            missContinues = 0;
            headContinues = 0;
            cliff_num = 0;

            attackSheilds = new bool[2];
            curGameState = GameState.Game_Start;
            groundArrows = new List<PlayerArrow>();
            ClearWeaponSplit();
            isFirstShoot = true;
            
            //横幅广告
            welvabex.OpenAdResultCallback openAdResultCallback = delegate (bool isSuccess)
            {
                if (isSuccess)
                {
                    LyAnalytics.eventNum(AppConst.Um_banner);
                }
            };
            LyAds.openAd(AppConst.Ad_banner, openAdResultCallback);
        }
        public abstract void ShowRound(bool _active);



        public abstract List<int> CurPlayerWeapons();

        //能否使用技能
        public bool CanUseWeaponSkill()
        {
            // Only a granted call uses the skill up, so after it this returns false for the rest
            // of the shot; ClearWeaponSplit clears it for the next shot.
            var canUse=!useWeaponSkill&&AttackUserId == GameDataManager.Instance.UserId;
            useWeaponSkill |= canUse;
            return canUse;
            
        }

        public void AttackHead()
        {
            headNum++;
        }


        //根据当前风来计算发射方向
        public Vector3 AfterWind(Vector3 _force)
        {
            // Zero wind falls into the -1 branch, but Winds[0] is 0, so the result is just the
            // normalized force.
            var i = 1;
            if (wind_type > 0)
            {
                i = 1;
            }
            else
            {
                i = -1;
            }

            var i_value = Mathf.Abs(wind_type);

            var wind = Winds[i_value];

            var _tplus = new Vector3(i * wind * 0.01f, 0, 0);
            var plus_rota = i * wind * 0.01f;
            // The input is normalized first, so its magnitude is dropped. For example, wind_type
            // -3 gives Winds[3] = 8, an offset of -0.08 and a scale of 0.92, which turns (1,0,0)
            // into (0.92,0,0) * 0.92 = (0.8464,0,0).
            var _afterForce = _force.normalized + _tplus;

            return _afterForce * (1 + plus_rota);
        }

        public virtual void StartFollow(Transform _follow)
        {
            myCameraFollow.SetFollow(_follow);
        }

        public virtual void StartFollow(Transform _follow, float _height)
        {
            myCameraFollow.SetFollow(_follow, _height);
        }

        public virtual void ToNextGame()
        {
        }

        public virtual void ToNextGame(long userId, int gameState, int windtype)
        {
        }

        public virtual void AttackSheild(){}
        
        public virtual void ShowMeter(int _meter)
        {
        }

        public virtual void HideMeter()
        {
        }

        public virtual bool IsLeft()
        {
            return false;
        }

        public virtual void CancelAttack()
        {
        }

        //清理过群的武器
        protected void CleanGroundArrow(int curRound)
        {
            try
            {
                // The loop walks backward so that removing an entry does not shift the ones still
                // to visit. With curRound 5, an arrow from round 2 gives -3 and is destroyed,
                // while one from round 3 gives -2 and stays.
                for (var i = groundArrows.Count - 1; i >= 0; i--)
                {
                    if (groundArrows[i].myRound - curRound < -2)
                    {
                        Object.Destroy(groundArrows[i].gameObject);
                        groundArrows.Remove(groundArrows[i]);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception ends the pass where it happened; arrows not yet visited stay until
                // the next call.
                LogController.LogWorning(this,"清理武器时出错"+ex);
            }
        }

        public virtual void LoseHp(int _hp, int bodyPart = 0)
        {
            // The attacker is read from the module GameModuleDataManager reports as current, not
            // from this instance. A head hit is counted only when the local user is the attacker.
            if (GameModuleDataManager.Instance.CurrentGameModule().AttackUserId ==
                GameDataManager.Instance.UserId && bodyPart == AppConst.HeadCode)
            {
                AttackHead();
            }
        }

        public virtual void LookatAnother(bool _isAttack)
        {
        }

        public virtual void SetCameraSize(float _size)
        {
        }
        
        public virtual void ChangeCameraSizeToMax()
        {
            myCameraFollow.ChangeTheSize(AppConst.MaxCameraSize,1.5f);
        }

        public virtual float PlayerDistance()
        {
            
            // Only the x axis is used, and the sign is dropped; player_gs needs both entries set.
            var _op = player_gs[1].transform.position.x - player_gs[0].transform.position.x;
            return _op > 0 ? _op : _op * -1;
        }

        public virtual void SetAngleAndForce(float _angle, float _force)
        {
            
        }

        public virtual void HideAngle()
        {
        }

        public virtual void ArrowOverTheScene()
        {
            
        }
        
        public virtual void ShowMyMeter()
        {
        }

        public virtual void SomeOneDie(long _userId)
        {
        }

        //动态更新PK界面所选中武器
        public virtual void ChangeWeapon(int _weapon_id)
        {
        }

        public virtual float ArcherTime()
        {
            // A positive aim angle keeps the shooting animation playing 0.2 s longer; any other
            // angle adds nothing.
            if (ShowAngle > 0)
            {
                //多播放一会
                return 0.2f;
            }

            return 0f;
        }

        public virtual void GameOver(long win)
        {
            // A win value of 0 selects the fail ad and event; any other value selects the win ad
            // and event.
            if (win == 0)
            {
                OpenAdResultCallback openAdResultCallback = delegate (bool isSuccess)
                {
                    if (isSuccess)
                    {
                        LyAnalytics.eventNum(AppConst.Um_fail);
                    }
                };
                LyAds.openAd(AppConst.Ad_fail, openAdResultCallback);
            }
            else
            {
                OpenAdResultCallback openAdResultCallback = delegate (bool isSuccess)
                {
                    if (isSuccess)
                    {
                        LyAnalytics.eventNum(AppConst.Um_win);
                    }
                };
                LyAds.openAd(AppConst.Ad_win, openAdResultCallback);
            }
        }

        public virtual void ShowGameEndPanel()
        {
            ResourcesManager.Instance.LoadAsset("Prefabs/UI/Game/GameEndPanel", delegate(GameObject go)
            {
                // panel is passed by ref so ShowPanel can store the created panel in this field.
                UICanvasManager.Instance.ShowPanel(ref panel, go, UICanvasManager.PanelLayer.ViewLayer,
                    UICanvasManager.PanelMode.Normal, false, false);
            });
            // Runs right after the load request, without waiting for the panel callback.
            myGameHpPanel.ShowRound(false);
        }
        #endregion

        #region 武器处理

        public void WeaponSplit(int _num)
        {
            splitNum += _num;
        }

        protected void ClearWeaponSplit()
        {
            splitNum = 0;
            useWeaponSkill = false;
        }

        public void CollectWeapon()
        {
            // Extra collections never push the count below zero.
            splitNum--;
            if (splitNum < 0)
            {
                splitNum = 0;
            }
            LogController.Log(this, "剩余收集数量" + splitNum);
        }
        
        public virtual void WeaponExplode(Vector3 _pos, int _weaponId)
        {
        }
        public virtual void WeaponLaser(Vector3 _pos, int _weaponId)
        {
        }

        public virtual void AddGroundArrow(PlayerArrow _arrow)
        {
            groundArrows.Add(_arrow);
        }

        public virtual void ShowVideo()
        {
        }

        //复活
        public virtual void Relive()
        {
        }

        #endregion

        #region 技能处理
        public virtual void UseSkill(){}
        #endregion

        #region 聊天处理

        public virtual void Chat(int _id)
        {
            
        }
        
        public void HideChatPanel()
        {
            if (chatPanel != null)
            {
                chatPanel.GetComponent<ChatPanel>().ClosePanel();
            }
        }

        public void ShowChatPanel()
        {
            // The prefab is loaded only the first time; after that the existing panel's ChatPanel
            // is shown again.
            if (chatPanel == null)
            {
                ResourcesManager.Instance.LoadAsset("Prefabs/UI/Game/ChatPanel", delegate(GameObject go)
                {
                    UICanvasManager.Instance.ShowPanel(ref chatPanel, go, UICanvasManager.PanelLayer.ViewLayer,
                        UICanvasManager.PanelMode.Normal, false, false);
                });
            }
            else
            {
                chatPanel.GetComponent<ChatPanel>().ShowPanel();
            }
            
        }

        public void ShowChatToastPanel()
        {
            ResourcesManager.Instance.LoadAsset("Prefabs/UI/Game/ChatToastPanel", delegate (GameObject go)
            {
                UICanvasManager.Instance.ShowPanel(ref chatToastPanel, go,
                    UICanvasManager.PanelLayer.ViewLayer,
                    UICanvasManager.PanelMode.Normal, false, false);
                // toastPanel is set only here, so ShowWords works only after this load callback
                // has run.
                toastPanel = chatToastPanel.GetComponent<ChatToastPanel>();
            });
        }

        public void ShowWords(int _index, int _id)
        {
            toastPanel.ShowOneToast(_index, _id);
        }
        #endregion
        
        /// <summary>
        /// Filled by the Show*Panel methods through ref; null until the first load completes.
        /// </summary>
        private GameObject chatPanel;
        private GameObject chatToastPanel;
        private ChatToastPanel toastPanel;
        public virtual void SendOneChat(int _id)
        {
        }
    }
}
