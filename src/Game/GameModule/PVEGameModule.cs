using System.Collections.Generic;
using DG.Tweening;
using LogFramework;
using UnityEngine;
using welvabex;
using Game.Core.Canvas;
using Game.Core.Const;
using Game.Core.Event;
using Game.Core.GameData;
using Game.Core.Music;
using Game.Core.Resource;
using Game.Core.Scene;
using Game.Module.Player;

namespace Game.GameModule
{
    /// <summary>
    /// 人机对战（也用于匹配到电脑的假 PVP）：自己在 0 号位，电脑在 1 号位，轮流射击
    /// </summary>
    public class PVEGameModule : GameModuleSingleton<PVEGameModule>
    {
        public float bestAngle;
        //当前攻击方的位置
        private int attackIndex;

        public PVEGameModule()
        {
            EventBus.Instance.Register(EventID.SceneExit, OnSceneExit);
        }

        public override void ShowScene()
        {
            base.ShowScene();
            attackIndex = 0;
            // panel 留给结算界面
            ResourcesManager.Instance.LoadAsset("Prefabs/UI/Game/GameHpPanel", go =>
            {
                GameObject hpPanel = null;
                UICanvasManager.Instance.ShowPanel(ref hpPanel, go, UICanvasManager.PanelLayer.MainLayer,
                    UICanvasManager.PanelMode.Normal, false, false);
                myGameHpPanel = hpPanel.GetComponent<GameHpPanel>();
            });
            ResourcesManager.Instance.LoadAsset("Prefabs/Scene/Scene_0", go => Instantiate(go));
            ResourcesManager.Instance.LoadAsset("Prefabs/Scene/Scene_0_1", go => Instantiate(go));
            ResourcesManager.Instance.LoadAsset("Prefabs/Scene/Scene_0_2", go => Instantiate(go));

            player_gs = new GameObject[2];
            players = new PlayerRigController[2];
            player_rs = new PlayerRotate[2];
            for (var i = 0; i < 2; i++)
            {
                var person = GameModuleDataManager.Instance.allPersons[i];
                ResourcesManager.Instance.LoadAsset("Prefabs/Players/" + GameDataManager.Instance.personasDic[person.userPersonId].persona_file, go =>
                {
                    player_gs[i] = Instantiate(go);
                    players[i] = player_gs[i].GetComponent<PlayerRigController>();
                    player_rs[i] = player_gs[i].GetComponent<PlayerRotate>();
                });
                players[i].SetMyDate(i == 0, person);
            }

            myCameraFollow = GameObject.Find("Main Camera").AddComponent<CameraFollow>();
            mainCamera = Camera.main;
            ShowChatToastPanel();

            // 先看一眼对手，再回到自己开始第一回合
            StartFollow(player_gs[1].transform);
            var _seq = DOTween.Sequence();
            _seq.InsertCallback(2f, ToNextGame);
        }

        public override void ToNextGame()
        {
            if (curGameState == GameState.Game_End)
            {
                return;
            }
            ClearWeaponSplit();
            attacking = false;
            round++;
            CleanGroundArrow(round);
            wind_type = UnityEngine.Random.Range(-4, 5);

            players[attackIndex].PrepareForAttack(true);
            // 最后一击时被打的人不再准备，播放最后一击的动画
            if (curGameState == GameState.Game_LastGame)
            {
                players[1 - attackIndex].PlayOneAnim(AnimationName.AnimName_LastShot);
            }
            else
            {
                players[1 - attackIndex].PrepareForBeAttack();
            }
            StartFollow(player_gs[attackIndex].transform);
            ShowPlayerAndMeter();
            ShowTheBestAngle();
            if (GameDataManager.Instance.curGameType == GameType.Game_PVE_like_PVP)
            {
                myGameHpPanel.StartTime(AppConst.RoundTime);
            }
            if (attackIndex == 1)
            {
                var _seq = DOTween.Sequence();
                _seq.InsertCallback(AppConst.ComputerWait, ComputerAttack);
            }
        }

        private void ShowPlayerAndMeter()
        {
            var _def = 1 - attackIndex;
            anOtherPlayerPos = players[_def].transform.position;
            OnePlayerPos = players[attackIndex].transform.position;
            OnePlayerWeaponPos = players[attackIndex].CurWeaponPos();

            myGameHpPanel.SetMeter(_def, (int)PlayerDistance());
            myGameHpPanel.ShowCurPlayer(GameModuleDataManager.Instance.allPersons[attackIndex].userName, wind_type);
            myGameHpPanel.SetRound(attackIndex == 0);
            myGameHpPanel.ShowWeaponBtn(attackIndex == 0);
            myGameHpPanel.ShowSkillBtn(attackIndex == 0);
            myGameHpPanel.ChangeWeaponResult(GameModuleDataManager.Instance.allPersons[0].useWeaponId);
        }

        /// <summary>
        /// 满力度时正好打到对手身体的角度（低弧线，算上风）
        /// </summary>
        public void ShowTheBestAngle()
        {
            // 新手引导的游戏类型也是 PVE，位移技能会调到这里
            if (AppSceneManager.Instance.CurrentSceneType != SceneType.PVEGameScene)
            {
                return;
            }
            Vector3 from = players[attackIndex].CurWeaponPos();
            Vector3 to = players[1 - attackIndex].transform.position + Vector3.up * AppConst.BodyHeight;
            float dir = players[attackIndex].IsLeft ? 1 : -1;
            float dx = Mathf.Abs(to.x - from.x), dy = to.y - from.y, g = -Physics2D.gravity.y;
            float err = float.MaxValue;
            for (float a = 0; a <= 45; a += 0.1f)
            {
                Vector3 v = AfterWind(new Vector3(dir * Mathf.Cos(a * Mathf.Deg2Rad), Mathf.Sin(a * Mathf.Deg2Rad), 0)) * AppConst.ArrowSpeed;
                float t = dx / (v.x * dir);
                float e = Mathf.Abs(v.y * t - 0.5f * g * t * t - dy);
                if (t > 0 && e < err)
                {
                    err = e;
                    bestAngle = a;
                }
            }
            LogController.Log(this, "最佳角度 " + bestAngle);
            myGameHpPanel.ShowBestAngle(bestAngle);
        }

        //电脑从最佳角度加一点误差，满力度射击
        private void ComputerAttack()
        {
            if (curGameState == GameState.Game_End || attackIndex != 1)
            {
                return;
            }
            ShowAngle = bestAngle + UnityEngine.Random.Range(-AppConst.ComputerError, AppConst.ComputerError);
            ShowForce = 1;
            float rad = ShowAngle * Mathf.Deg2Rad;
            players[1].Archery(AfterWind(new Vector3(-Mathf.Cos(rad), Mathf.Sin(rad), 0)));
        }

        public override void LookatAnother(bool _isAttack)
        {
            if (_isAttack)
            {
                attacking = true;
            }
            if (curGameState == GameState.Game_End)
            {
                return;
            }
            // 最后一击没打中也结束
            if (curGameState == GameState.Game_LastGame)
            {
                GameOver(-1);
                return;
            }
            players[attackIndex].LoseFury();
            var _def = 1 - attackIndex;
            // 对手没血了：进入最后一击，还是这个人射
            if (players[_def].myPlayerInfo.Hp == 0)
            {
                curGameState = GameState.Game_LastGame;
                myGameHpPanel.ShowLastShoot(true);
            }
            else
            {
                attackIndex = _def;
            }
            var _seq = DOTween.Sequence();
            if (attacking)
            {
                _seq.InsertCallback(AppConst.StandTime, () => players[_def].PlayOneAnim(AnimationName.AnimName_StandUp));
                _seq.InsertCallback(AppConst.StandTime + AppConst.StandToPrepare, ToNextGame);
            }
            else
            {
                _seq.InsertCallback(1.5f, ToNextGame);
            }
        }

        public override void LoseHp(int _hp, int bodyPart = 0)
        {
            base.LoseHp(_hp, bodyPart);
            var _def = 1 - attackIndex;
            // 护盾挡住一次伤害
            if (players[_def].isShield)
            {
                _hp = 0;
                players[_def].LoseShield();
            }
            players[_def].myPlayerInfo.BeHit(_hp);
            LogController.Log(this, string.Format("{0} 受到伤害 {1} 部位 {2} 剩余 {3}", players[_def].name, _hp, bodyPart, players[_def].myPlayerInfo.Hp));
            myGameHpPanel.ShowLoseHp(player_gs[_def].transform.position, _hp);
            ShowHp(_def);
        }

        private void ShowHp(int _index)
        {
            myGameHpPanel.HpChange(_index, players[_index].myPlayerInfo.Hp * 1f / players[_index].myPlayerInfo.MaxHp);
        }

        public override void WeaponExplode(Vector3 _pos, int _weaponId)
        {
            players[1 - attackIndex].WhenExplode(_pos, _weaponId);
        }

        public override void WeaponLaser(Vector3 _pos, int _weaponId)
        {
            players[1 - attackIndex].WhenLaser(_pos, _weaponId);
        }

        public override void ArrowOverTheScene()
        {
            LogController.Log(this, "武器超出场景范围", ColorType.Red);
            if (curGameState == GameState.Game_LastGame)
            {
                GameOver(-1);
                return;
            }
            LookatAnother(false);
        }

        public override void GameOver(long _userId)
        {
            if (curGameState == GameState.Game_End)
            {
                return;
            }
            curGameState = GameState.Game_End;
            EventBus.Instance.Post(EventID.CloseGameTime);
            // 掉进陷阱的人输，否则没血的人输
            isWin = _userId == -2 ? players[1].IsInTrap : players[1].myPlayerInfo.Hp == 0;
            LogController.LogWorning(this, "游戏结束 胜利:" + isWin);
            players[isWin ? 0 : 1].PlayOneAnim(AnimationName.AnimName_Win);
            MusicManager.Instance.PlayFxSound(isWin ? "Audios/FxSounds/win" : "Audios/FxSounds/lose");
            base.GameOver(isWin ? 1 : 0);
            PostGameResult("0");
        }

        public override void SetAngleAndForce(float _angle, float _force)
        {
            ShowAngle = _angle;
            ShowForce = _force;
            OnePlayerWeaponPos = players[0].CurWeaponPos();
            OnePlayerPos = players[0].transform.position;
            myGameHpPanel.ShowAngle(mainCamera.WorldToScreenPoint(OnePlayerPos), mainCamera.WorldToScreenPoint(OnePlayerWeaponPos), ShowAngle, ShowForce);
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

        public override void UseSkill()
        {
            players[0].UseSkill(GameDataManager.Instance.SkillId, UnityEngine.Random.Range(0, 1000));
            ShowHp(0);
        }

        public override void ChangeWeapon(int _weapon_id)
        {
            GameModuleDataManager.Instance.allPersons[0].useWeaponId = _weapon_id;
            players[0].ChangeWeapon(_weapon_id);
            myGameHpPanel.ChangeWeaponResult(_weapon_id);
        }

        public override void SendOneChat(int _id)
        {
            ShowWords(0, _id);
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
                if (_weapon != 0 && !_res.Contains(_weapon))
                {
                    _res.Add(_weapon);
                }
            }
            // 只列出可以换的武器
            _res.Remove(GameModuleDataManager.Instance.allPersons[0].useWeaponId);
            return _res;
        }

        private void OnSceneExit(EventParameters param)
        {
            DOTween.KillAll(false);
            LyAds.closeAllBannerAd();
        }
    }
}
