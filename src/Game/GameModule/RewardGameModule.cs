/*
 * Runs the single-player reward round, in which the player shoots at an apple placed over a
 * second, target character. ShowScene resets the counters, loads the panel, the scene pieces and
 * both characters, and after a one-second tween starts the first turn. Each shot ends in
 * WeaponExplode or WeaponLaser, which test for an apple hit, and then in LookatAnother, which adds
 * to the score or takes away one of the attempts and schedules ToNextGame. When the attempts reach
 * zero, GameOver either offers a relive (by ad or gold) or ends the game, posts the result to the
 * server and shows the end panel from the reply.
 */
using DG.Tweening;
using welvabex;
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using LogFramework;
using Game.Core.Const;
using Game.Core.Event;
using Game.Core.Resource;
using Game.Core.Canvas;
using Game.Core.GameData;
using Game.Core.Music;
using Game.Core.Download;
using Game.Core.PopupMessage;
using Game.Module.Player;

namespace Game.GameModule {
    /// <summary>
    /// Uses turn and state fields from its base module (round, attacking, isRelive, curGameState,
    /// panel, players) together with its own counters.
    /// </summary>
    public class RewardGameModule : GameModuleSingleton<RewardGameModule> {
        /// <summary>
        /// Shots left before the game ends; ShowScene resets it to 3, each miss takes one and
        /// Relive adds one.
        /// </summary>
        private int attackTime = 3;

        /// <summary>
        /// Height above the target's position at which the apple is placed.
        /// </summary>
        private float applePos_y = 3.8f;

        private RewardGamePanel myRewardPanel;

        /// <summary>
        /// Set only by the ad reward callback; CloseMovie reads it to choose between a relive and
        /// ending the game.
        /// </summary>
        private bool seeMovie;

        //当前分数
        public int appleNum;
        /// <summary>
        /// Counts diamond apples hit; it is reported apart from appleNum when the game ends.
        /// </summary>
        public int diamondAppleNum;
        /// <summary>
        /// X positions the shooter can be moved to after a hit, one picked at random.
        /// </summary>
        private float[] myPoss;

        /// <summary>
        /// The apple in play; null until its asset loads, and destroyed on a hit or at the next
        /// turn.
        /// </summary>
        GameObject apple_g;
        //苹果类型
        private AppleType curAppleType;
        //打到苹果的标志
        private bool attackApple;

        /// <summary>
        /// Subscribes once for the whole lifetime of the singleton, so tweens and banners are
        /// cleared whenever any scene exits.
        /// </summary>
        public RewardGameModule() {
            Singleton<EventBus>.Instance.Register(EventID.SceneExit, OnSceneExit);
        }

        public override void ShowScene() {
            base.ShowScene();
            // Changes the shared AppConst.ArrowXMax, so any code that reads it uses the
            // reward-mode limit while this mode runs.
            AppConst.ArrowXMax = AppConst.ArrowXMaxReward;
            isRelive = false;
            attackTime = 3;
            appleNum = 0;
            diamondAppleNum = 0;
            myPoss = new float[] { -5f, -15f, -22f, -30f, -38f };
            Singleton<ResourcesManager>.Instance.LoadAsset("Prefabs/UI/Game/RewardGamePanel", delegate (GameObject go) {
                Singleton<UICanvasManager>.Instance.ShowPanel(ref panel, go, UICanvasManager.PanelLayer.MainLayer, UICanvasManager.PanelMode.Normal, false, false);
                myRewardPanel = panel.GetComponent<RewardGamePanel>();
                myRewardPanel.SetLeftNum(attackTime);
            }, false, true);
            Singleton<ResourcesManager>.Instance.LoadAsset("Prefabs/Scene/Scene_0_0_none", delegate (GameObject go) {
                Instantiate<GameObject>(go);
            }, false, true);
            Singleton<ResourcesManager>.Instance.LoadAsset("Prefabs/Scene/Scene_0_1", delegate (GameObject go) {
                Instantiate<GameObject>(go);
            }, false, true);
            Singleton<ResourcesManager>.Instance.LoadAsset("Prefabs/Scene/Scene_0_2", delegate (GameObject go) {
                Instantiate<GameObject>(go);
            }, false, true);
            mainCamera = Camera.main;

            //加载玩家
            player_gs = new GameObject[2];
            players = new PlayerRigController[2];
            player_rs = new PlayerRotate[2];
            // players[0] is used right after this loop, so the arrays have to be filled by the
            // time it ends, which holds only if LoadAsset calls these callbacks before it returns;
            // the callbacks also read the shared loop variable i.
            for (int i = 0; i < 2; i++) {
                string filePath = string.Format("Prefabs/Players/{0}", Singleton<GameDataManager>.Instance.personasDic[Singleton<GameModuleDataManager>.Instance.allPersons[i].userPersonId].persona_file);
                LogController.Log(this, filePath);
                Singleton<ResourcesManager>.Instance.LoadAsset(filePath, delegate (GameObject go) {
                    player_gs[i] = Instantiate(go);
                    players[i] = player_gs[i].GetComponent<PlayerRigController>();
                    player_rs[i] = player_gs[i].GetComponent<PlayerRotate>();
                }, false, true);
            }
            //初始化玩家数据
            players[0].SetMyDate(true, Singleton<GameModuleDataManager>.Instance.allPersons[0]);
            players[1].SetMyDate(false, Singleton<GameModuleDataManager>.Instance.allPersons[1]);

            //初始化摄像机位置
            myCameraFollow = GameObject.Find("Main Camera").AddComponent<CameraFollow>();
            //初始化摄像头目标位置
            StartFollow(player_gs[1].transform);
            //开始游戏
            Sequence seq = DOTween.Sequence();
            seq.InsertCallback(1f, () => {
                StartFollow(player_gs[0].transform);
                players[0].PrepareForAttack(true);
                players[1].PrepareForBeAttack();
                CreateApple();
                myCameraFollow.SetFollow(players[0].transform.position, players[1].transform.position);
            });

            //苹果状态
            attackApple = false;
            curAppleType = AppleType.Apple_Normal;
            // This first increment comes before any round check, and ToNextGame adds the next one.
            round++;
        }

        /// <summary>
        /// Clears the last shot's effects and apple and sets up a fresh turn; it runs from the
        /// tweens in LookatAnother and from Relive.
        /// </summary>
        public override void ToNextGame() {
            // With no attempt left the relive panel is up; Relive gives one back before it calls this.
            if (curGameState == GameState.Game_End || attackTime <= 0) {
                return;
            }
            ClearWeaponSplit();
            if (apple_g != null) {
                GameObject.Destroy(apple_g);
            }
            attacking = false;
            round++;
            // Every DiamondAppleRoundNum-th round gets a diamond apple; with a value of 5, rounds
            // 5, 10 and 15 would have one.
            if (round % AppConst.DiamondAppleRoundNum == 0) {
                CreateApple(AppleType.Apple_Diamond);
            } else {
                CreateApple();
            }
            players[0].PrepareForAttack(true);
            players[1].PrepareForBeAttack();
            myCameraFollow.SetFollow(players[0].transform.position, players[1].transform.position);
            attackApple = false;
        }

        //创建苹果
        void CreateApple(AppleType _type = AppleType.Apple_Normal) {
            string fileName = null;
            if (_type == AppleType.Apple_Diamond) {
                fileName = "Prefabs/Apple/diamondapple";
                myRewardPanel.ShowOneDiamondApple();
            } else {
                fileName = "Prefabs/Apple/apple";
            }
            Vector3 pos = players[1].transform.position;
            Singleton<ResourcesManager>.Instance.LoadAsset(fileName, delegate (GameObject go) {
                // A target at (10, 0, 0) gets its apple at (10, 3.8, 0).
                apple_g = Instantiate<GameObject>(go, new Vector3(pos.x, pos.y + applePos_y, pos.z), Quaternion.identity);
                apple_g.GetComponent<Apple>().SetType(_type);
                curAppleType = _type;
            }, false, true);
        }

        /// <summary>
        /// On the last game a shot leaving the scene ends the match straight away; otherwise it
        /// counts as a miss without an attack.
        /// </summary>
        public override void ArrowOverTheScene() {
            LogController.Log(this, "武器超出场景范围", ColorType.Red);
            if (curGameState == GameState.Game_LastGame) {
                GameOver(-1);
                return;
            }
            LookatAnother(false);
        }

        //打到苹果
        public void AttackApple() {
            attackApple = true;
            //如果是钻石苹果
            if (curAppleType == AppleType.Apple_Diamond) {
                LogController.Log(this, "奖励钻石");
                diamondAppleNum++;
                LogController.Log(this, "当前钻石苹果数量");
                myRewardPanel.SetDiamondAppleNum(diamondAppleNum);
            }
            int count = myPoss.Length;
            Vector3 pos = players[0].transform.position;
            // Random.Range with ints leaves out the upper bound, so the index runs from 0 to
            // myPoss.Length - 1.
            players[0].transform.position = new Vector3(myPoss[UnityEngine.Random.Range(0, count)], pos.y, pos.z);
            players[0].PlayOneAnim(AnimationName.AnimName_Standby, 0.2f);
            if (curAppleType == AppleType.Apple_Normal) {
                CreateEffect("Prefabs/effect/Apple/explored_apple_red");
            } else {
                CreateEffect("Prefabs/effect/Apple/explored_apple_purple");
            }
            Singleton<MusicManager>.Instance.PlayFxSound("Audios/FxSounds/apple");
        }

        void CreateEffect(string fileName) {
            Singleton<ResourcesManager>.Instance.LoadAsset(fileName, delegate (GameObject go) {
                Instantiate(go, apple_g.transform.position, Quaternion.identity);
            }, false, true);
        }

        //隐藏血和力度
        public override void HideAngle() {
            myRewardPanel.HideAngle();
        }

        /// <summary>
        /// Runs at the end of each shot: _isAttack true means the shot reached the target, false
        /// means it left the scene.
        /// </summary>
        public override void LookatAnother(bool _isAttack) {
            if (_isAttack) {
                attacking = true;
            }

            if (curGameState == GameState.Game_End) {
                LogController.Log(this, "都打完啦啊");
                return;
            }
            // A miss drops the apple under gravity only if this turn hit the target; attacking is
            // reset to false only in ToNextGame.
            if (!attackApple) {
                if (attacking && apple_g != null) {
                    LogController.Log(this, "苹果落下");
                    apple_g.GetComponent<Apple>().UseGravity();
                }
                attackTime--;
                myRewardPanel.SetLeftNum(attackTime);
                // Once a miss uses up the last shot, GameOver runs, and the ToNextGame scheduled
                // below then returns at its guard.
                if (attackTime <= 0) {
                    GameOver(0);
                }
            } else {
                LogController.Log(this, "打到苹果计数");
                appleNum++;
                myRewardPanel.SetAppleNum(appleNum);
                StartFollow(players[1].transform, 0);
            }
            Sequence seq = DOTween.Sequence();
            // After an attack the target is moved back to its start at 0.5 s, stands up at
            // StandTime and the next turn starts once StandToPrepare has also passed.
            if (_isAttack) {
                seq.InsertCallback(0.5f, delegate {
                    players[1].transform.position = new Vector3(AppConst.StartPositionReward, 0, 0);
                });
                seq.InsertCallback(AppConst.StandTime, delegate {
                    players[1].PlayOneAnim(Game.Module.Player.AnimationName.AnimName_StandUp, 0.2f);
                });
                seq.InsertCallback(AppConst.StandTime + AppConst.StandToPrepare, delegate {
                    ToNextGame();
                });
            } else {
                seq.InsertCallback(1.5f, delegate {
                    ToNextGame();
                });
            }
        }

        public override void SetAngleAndForce(float _angle, float _force) {
            ShowAngle = _angle;
            ShowForce = _force;
            OnePlayerWeaponPos = players[0].CurWeaponPos();
            OnePlayerPos = players[0].transform.position;
            // The angle display is given in screen space, so both world points go through the main
            // camera.
            myRewardPanel.ShowAngle(mainCamera.WorldToScreenPoint(OnePlayerPos), mainCamera.WorldToScreenPoint(OnePlayerWeaponPos), ShowAngle, ShowForce);
        }

        /// <summary>
        /// Guarded by Game_End so results are posted only once; the relive branch leaves the state
        /// unchanged so that Relive can go on with the game.
        /// </summary>
        public override void GameOver(long _userId) {
            if (curGameState == GameState.Game_End) {
                LogController.Log(this, "已经结算过了");
                return;
            }
            LogController.Log(this, "游戏结束,是否复活过  " + isRelive + "       " + LyAds.isAdReady(AppConst.Ad_relive));
            // A relive is offered once per game (isRelive), and only if a relive ad is ready or
            // the player has at least ReliveGold.
            if (!isRelive && (LyAds.isAdReady(AppConst.Ad_relive) || Singleton<GameDataManager>.Instance.Gold >= AppConst.ReliveGold)) {
                Singleton<ResourcesManager>.Instance.LoadAsset("Prefabs/UI/Game/RelivePanel", delegate (GameObject go) {
                    GameObject gameObject = null;
                    Singleton<UICanvasManager>.Instance.ShowPanel(ref gameObject, go, UICanvasManager.PanelLayer.MainLayer, UICanvasManager.PanelMode.Normal, false, false);
                }, false, true);
            } else {
                curGameState = GameState.Game_End;
                LogController.LogWorning(this, "结束了");
                Dictionary<string, string> formData = new Dictionary<string, string>();
                formData.Add("user_id", Singleton<GameDataManager>.Instance.UserId.ToString());
                formData.Add("game_type", "2");
                formData.Add("apple_num", appleNum.ToString());
                formData.Add("diamonds_apple_num", diamondAppleNum.ToString());
                // The reward mode always reports a loss; bool.ToString gives "False".
                formData.Add("is_win", false.ToString());
                Singleton<MusicManager>.Instance.PlayFxSound("Audios/FxSounds/lose");
                base.GameOver(0);
                // The result goes to the server and GetGameResult handles the reply.
                MonoSingleton<DownloadManager>.Instance.HttpPost(Game.Core.Const.AppConst.OfficalServerIP + AppConst.Url_sendTaskInfo, formData, GetGameResult);
                formData = null;
            }
        }

        /// <summary>
        /// Shows the end panel only for a reply with code 0; a JSON parse error or a missing data
        /// field is caught and shown as a connection-failure tip.
        /// </summary>
        void GetGameResult(string _result) {
            try {
                JsonParent _jsonParent = JsonMapper.ToObject<JsonParent>(_result);
                if (_jsonParent.code == 0) {
                    myResult = JsonMapper.ToObject<GameResultObj>(_jsonParent.data.ToJson());
                    ShowGameEndPanel();
                } else {
                    Singleton<PopupMessageManager>.Instance.ShowTip("获取服务器数据失败", TipPosition.Middle, 0.5f);
                }
            } catch (Exception ex) {
                LogController.LogWorning(this, "连接失败" + ex.ToString());
                Singleton<PopupMessageManager>.Instance.ShowTip("连接失败", TipPosition.Middle, 0.5f);
            }
        }

        /// <summary>
        /// The panel reference is local, so this module keeps no handle on the end panel.
        /// </summary>
        public override void ShowGameEndPanel() {
            GameObject rewardpanel = null;
            Singleton<ResourcesManager>.Instance.LoadAsset("Prefabs/UI/Game/RewardEndPanel", delegate (GameObject go) {
                Singleton<UICanvasManager>.Instance.ShowPanel(ref rewardpanel, go, UICanvasManager.PanelLayer.ViewLayer, UICanvasManager.PanelMode.Normal, false, false);
            }, false, true);
        }

        public override void WeaponExplode(Vector3 _pos, int _weaponId) {
            // The weapon's attack_type_value is used as the hit radius.
            float _distance = Singleton<GameDataManager>.Instance.weaponsDic[_weaponId].attack_type_value;
            // The test is strict: with a radius of 2, an apple 1.5 away is hit and one exactly 2
            // away is not.
            if (apple_g != null && Vector3.Distance(_pos, apple_g.transform.position) < _distance) {
                AttackApple();
                Destroy(apple_g);
            }
            // The target takes the explosion whether or not the apple was hit.
            players[1].WhenExplode(_pos, _weaponId);
        }

        public override void WeaponLaser(Vector3 _pos, int _weaponId) {
            float _distance = Singleton<GameDataManager>.Instance.weaponsDic[_weaponId].attack_type_value;
            if (apple_g != null && LaserDistanceRight(_pos, apple_g.transform.position, _distance)) {
                AttackApple();
                Destroy(apple_g);
            }
            players[1].WhenLaser(_pos, _weaponId);
        }

        /// <summary>
        /// A hit needs the laser point within _distance horizontally and above the apple by less
        /// than 30: (5, 20) against an apple at (4, 3.8) with distance 2 gives 1 &lt; 2, 20 &gt;
        /// 3.8 and 16.2 &lt; 30, so it hits.
        /// </summary>
        bool LaserDistanceRight(Vector3 _pos, Vector3 _otherPos, float _distance) {
            return Mathf.Abs(_pos.x - _otherPos.x) < _distance && _pos.y > _otherPos.y && _pos.y - _otherPos.y < 30;
        }

        public override List<int> CurPlayerWeapons() {
            return null;
        }

        public override void ShowRound(bool _active) {
        }

        /// <summary>
        /// seeMovie is set only by the reward callback, and the close callback waits 0.5 s before
        /// CloseMovie reads it.
        /// </summary>
        public override void ShowVideo() {
            seeMovie = false;
            OpenAdResultCallback resultCallback = delegate (bool isSuccess) {
            };
            OnAdRewardCallback rewardCallback = delegate {
                welvabex.LyAnalytics.eventNum(AppConst.Um_relive);
                seeMovie = true;
            };
            OnAdCloseCallback closeCallback = delegate {
                Sequence seq = DOTween.Sequence();
                seq.InsertCallback(0.5f, delegate {
                    CloseMovie();
                });
            };
            LyAds.openAd(AppConst.Ad_relive, resultCallback, rewardCallback, closeCallback);
        }

        //视频广告播放结束后
        private void CloseMovie() {
            if (seeMovie) {
                Relive();
            } else {
                // Without the reward the game-over path runs again with the shooter's id.
                GameOver(players[0].userId);
            }
        }

        /// <summary>
        /// Gives back one shot, so attackTime goes from 0 to 1 and ToNextGame gets past its guard;
        /// isRelive makes the next GameOver end the game.
        /// </summary>
        public override void Relive() {
            LogController.Log(this, "复活");
            attackTime++;
            myRewardPanel.SetLeftNum(attackTime);
            isRelive = true;
            ToNextGame();
        }

        private void OnSceneExit(EventParameters param) {
            // Kills every tween without completing it, so pending callbacks such as a scheduled
            // ToNextGame never run.
            DOTween.KillAll(false);
            LyAds.closeAllBannerAd();
        }
    }
}
