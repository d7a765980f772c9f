/*
 * Runs a local turn-based match between the user in slot 0 and the computer in slot 1. Each round,
 * ToNextGame picks the wind, readies the attacker and the target, moves the camera and computes
 * the full-force angle that hits the target. When slot 1 attacks, ComputerAttack fires from that
 * angle after a delay. When a weapon ends, LookatAnother either swaps the attacker or enters
 * last-shot state, then schedules the next round with DOTween delays. Damage is applied locally in
 * LoseHp, and GameOver decides the result from slot 1's health or trap state.
 */
using DG.Tweening;
using LogFramework;
using UnityEngine;
using Game.Core.Const;
using Game.Core.GameData;
using Game.Core.Scene;
using Game.Module.Player;

namespace Game.GameModule
{
    /// <summary>
    /// 人机对战（也用于匹配到电脑的假 PVP）：自己在 0 号位，电脑在 1 号位，轮流射击
    /// </summary>
    public class PVEGameModule : BattleGameModule<PVEGameModule>
    {
        /// <summary>
        /// Written by ShowTheBestAngle each round and read by ComputerAttack and the HUD.
        /// </summary>
        public float bestAngle;

        public override void ShowScene()
        {
            base.ShowScene();
            attackIndex = 0;
            // Passes the user's own id here, where the PVP module passes leftUserId.
            LoadBattle(GameModuleDataManager.Instance.allPersons[0].userId);

            // 先看一眼对手，再回到自己开始第一回合
            StartFollow(player_gs[1].transform);
            var _seq = DOTween.Sequence();
            // ToNextGame runs two seconds later, after the camera has shown the opponent.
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
            // The round counter is raised before CleanGroundArrow receives it.
            round++;
            CleanGroundArrow(round);
            // Integer Random.Range excludes its upper bound, so the wind falls in -4..4.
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
            // Only the computer's turn is automated. On the user's turn nothing is scheduled here.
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

            ShowTurn(_def);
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
            // Aims from the attacker's weapon to the target's position raised by BodyHeight.
            Vector3 from = players[attackIndex].CurWeaponPos();
            Vector3 to = players[1 - attackIndex].transform.position + Vector3.up * AppConst.BodyHeight;
            float dir = players[attackIndex].IsLeft ? 1 : -1;
            // g is the gravity magnitude as a positive number; dx is an absolute distance, and dir
            // carries the direction.
            float dx = Mathf.Abs(to.x - from.x), dy = to.y - from.y, g = -Physics2D.gravity.y;
            float err = float.MaxValue;
            // Tries every angle from 0 to 45 degrees in 0.1 steps at full speed. For each, the
            // wind-adjusted velocity gives the flight time t = dx / horizontal speed and the
            // vertical miss |vy·t − g·t²/2 − dy|. The angle with the smallest miss wins, and
            // capping at 45 keeps the lower arc.
            for (float a = 0; a <= 45; a += 0.1f)
            {
                Vector3 v = AfterWind(new Vector3(dir * Mathf.Cos(a * Mathf.Deg2Rad), Mathf.Sin(a * Mathf.Deg2Rad), 0)) * AppConst.ArrowSpeed;
                float t = dx / (v.x * dir);
                float e = Mathf.Abs(v.y * t - 0.5f * g * t * t - dy);
                // t > 0 drops angles where wind turns the horizontal speed backwards. If every
                // angle is dropped, bestAngle keeps the previous round's value.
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
            // Float Random.Range includes both bounds, so the angle stays within ±ComputerError of
            // the best angle.
            ShowAngle = bestAngle + UnityEngine.Random.Range(-AppConst.ComputerError, AppConst.ComputerError);
            ShowForce = 1;
            float rad = ShowAngle * Mathf.Deg2Rad;
            // The x component is negative, so the computer always fires toward −x.
            players[1].Archery(AfterWind(new Vector3(-Mathf.Cos(rad), Mathf.Sin(rad), 0)));
        }

        public override void LookatAnother(bool _isAttack)
        {
            if (_isAttack)
            {
                // Once set, attacking stays true until ToNextGame resets it.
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
                // Otherwise the turn passes to the other slot.
                attackIndex = _def;
            }
            var _seq = DOTween.Sequence();
            // After a hit, the target stands up at StandTime and the next round starts
            // StandToPrepare later. A miss waits a flat 1.5 s.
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
            // BeHit receives the damage after the shield check, so a shielded hit deals 0 and only
            // removes the shield.
            players[_def].myPlayerInfo.BeHit(_hp);
            LogController.Log(this, string.Format("{0} 受到伤害 {1} 部位 {2} 剩余 {3}", players[_def].name, _hp, bodyPart, players[_def].myPlayerInfo.Hp));
            myGameHpPanel.ShowLoseHp(player_gs[_def].transform.position, _hp);
            ShowHp(_def);
        }

        public override void ArrowOverTheScene()
        {
            LogController.Log(this, "武器超出场景范围", ColorType.Red);
            // A last shot that leaves the scene ends the game at once, the same way a missed last
            // shot does.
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
            // 掉进陷阱的人输，否则没血的人输
            EndGame(_userId == -2 ? players[1].IsInTrap : players[1].myPlayerInfo.Hp == 0, "0");
        }

        public override void SetAngleAndForce(float _angle, float _force)
        {
            // Only slot 0 aims here; the HUD gets the screen positions of the player and the
            // weapon to draw the aim.
            ShowAngle = _angle;
            ShowForce = _force;
            OnePlayerWeaponPos = players[0].CurWeaponPos();
            OnePlayerPos = players[0].transform.position;
            myGameHpPanel.ShowAngle(mainCamera.WorldToScreenPoint(OnePlayerPos), mainCamera.WorldToScreenPoint(OnePlayerWeaponPos), ShowAngle, ShowForce);
        }

        public override void UseSkill()
        {
            // Passes a random seed in 0..999; in PVP the seed comes from the server instead.
            players[0].UseSkill(GameDataManager.Instance.SkillId, UnityEngine.Random.Range(0, 1000));
            ShowHp(0);
        }

        public override void ChangeWeapon(int _weapon_id)
        {
            // Written into allPersons as well, so the player info records the new weapon.
            GameModuleDataManager.Instance.allPersons[0].useWeaponId = _weapon_id;
            players[0].ChangeWeapon(_weapon_id);
            myGameHpPanel.ChangeWeaponResult(_weapon_id);
        }

        public override void SendOneChat(int _id)
        {
            ShowWords(0, _id);
        }
    }
}
