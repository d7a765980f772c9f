/*
 * Runs a networked match in which local actions are sent through PvPGameProxy, and effects are
 * applied only when the matching broadcast arrives, for both players alike. Slot 0 is the local
 * user, and Index maps a user id to a slot. The server drives rounds through the three-argument
 * ToNextGame. Hits add up damage locally, LookatAnother reports it once, and CalculateHp applies
 * the health the server returns.
 */
using DG.Tweening;
using LogFramework;
using UnityEngine;
using Game.Core.Const;
using Game.Core.GameData;
using Game.Module.Player;

namespace Game.GameModule
{
    /// <summary>
    /// 联网对战：自己在 0 号位；每个动作先发给服务器，两边都按广播来播放
    /// </summary>
    public class PVPGameModule : BattleGameModule<PVPGameModule>
    {
        /// <summary>
        /// Set inside the delayed round callback, so it changes only when the round actually
        /// starts.
        /// </summary>
        public long curAttackUserid;
        //这一击的伤害，武器全部停下后由攻击方一次上报
        private int damage;
        private int hitPart;
        /// <summary>
        /// Guards LookatAnother so that one shot reports its damage at most once.
        /// </summary>
        private bool weapEnd;

        private PvPGameProxy Proxy
        {
            get { return Singleton<PvPGameProxy>.Instance; }
        }

        private int Index(long _userId)
        {
            // Any id that is not the user's, including an unknown one, maps to slot 1.
            return GameModuleDataManager.Instance.allPersons[0].userId == _userId ? 0 : 1;
        }

        public override void ShowScene()
        {
            base.ShowScene();
            LoadBattle(GameModuleDataManager.Instance.leftUserId);
            // 站位是各自随机的，以自己这边为准同步给对方
            Proxy.SendMyPos(player_gs[0].transform.position);
            Proxy.GameUserReady();
        }

        public void LoadSceneResult()
        {
            LogController.Log(this, "双方准备完毕");
            StartFollow(player_gs[1].transform);
        }

        public override void ToNextGame(long userId, int gameState, int windtype)
        {
            if (curGameState == GameState.Game_End)
            {
                return;
            }
            wind_type = windtype;
            // The server's number is cast straight to GameState, so it must use the same 0..3
            // values.
            curGameState = (GameState)gameState;
            // 第一回合先看一眼对手，之后等被打的人站起来；回合开始时才换攻击方，上一击还在落的武器不算他的
            DOTween.Sequence().InsertCallback(curGameState == GameState.Game_Start ? 2f : AppConst.StandTime + AppConst.StandToPrepare, () =>
            {
                curAttackUserid = userId;
                ToNextGame();
            });
        }

        public override void ToNextGame()
        {
            if (curGameState == GameState.Game_End)
            {
                return;
            }
            // The attacker's slot is worked out again from the id every round.
            attackIndex = Index(curAttackUserid);
            var _def = 1 - attackIndex;
            ClearWeaponSplit();
            attacking = weapEnd = false;
            // Damage and hit part are cleared here so each shot starts counting from zero.
            damage = hitPart = 0;
            round++;
            CleanGroundArrow(round);
            players[attackIndex].PrepareForAttack(true);
            players[_def].PrepareForBeAttack();
            StartFollow(player_gs[attackIndex].transform);
            anOtherPlayerPos = players[_def].transform.position;
            ShowTurn(_def);
        }

        public void ResetPlayerPos(long _userId, float _x, float _y)
        {
            player_gs[Index(_userId)].transform.position = new Vector3(_x, _y, 0);
        }

        public override void ChangeWeapon(int _weapon_id)
        {
            Proxy.SendChangeWeapon(_weapon_id);
        }

        public void ChangeWeaponResult(long _userId, int _weaponId)
        {
            var _index = Index(_userId);
            GameModuleDataManager.Instance.allPersons[_index].useWeaponId = _weaponId;
            players[_index].ChangeWeapon(_weaponId);
            if (_index == 0)
            {
                myGameHpPanel.ChangeWeaponResult(_weaponId);
            }
        }

        public void ChangeAngleResult(float _x, float _y, float _force)
        {
            // The angle is measured from the horizontal whatever the facing: because x is taken as
            // absolute, (−1, 1) and (1, 1) both give 45 degrees.
            ShowAngle = Mathf.Atan2(_y, Mathf.Abs(_x)) * Mathf.Rad2Deg;
            ShowForce = _force;
            player_rs[attackIndex].AutoRotate(new Vector3(_x, _y, 0));
            OnePlayerWeaponPos = players[attackIndex].CurWeaponPos();
            OnePlayerPos = players[attackIndex].transform.position;
            myGameHpPanel.ShowAngle(mainCamera.WorldToScreenPoint(OnePlayerPos), mainCamera.WorldToScreenPoint(OnePlayerWeaponPos), ShowAngle, ShowForce);
        }

        public void ThrowWeaponResult(float _x, float _y, float _force)
        {
            ShowForce = _force;
            HideAngle();
            // Wind is applied on this client to the broadcast direction before the shot.
            players[attackIndex].Archery(AfterWind(new Vector3(_x, _y, 0)), _force);
        }

        public void UseWeaponSkillResult(Vector3 _pos, int _type, Vector3 _direction)
        {
            // Snaps the current weapon to the broadcast position and velocity before splitting, so
            // both clients split from the same state.
            curArrow.transform.position = _pos;
            curArrow.GetComponent<Rigidbody2D>().velocity = _direction;
            curArrow.Split();
        }

        public override void LoseHp(int _hp, int bodyPart = 0)
        {
            base.LoseHp(_hp, bodyPart);
            var _def = players[1 - attackIndex];
            if (_def.isShield)
            {
                _hp = 0;
                _def.LoseShield();
            }
            // Sums every hit of the shot but keeps only the last body part. For example, hits of
            // 10 and 5 report 15.
            damage += _hp;
            hitPart = bodyPart;
        }

        //武器停下：攻击方上报伤害（没打中是 0），服务器回剩余血量和下一回合
        public override void LookatAnother(bool _isAttack)
        {
            if (weapEnd || curGameState == GameState.Game_End)
            {
                return;
            }
            weapEnd = true;
            // attacking takes the value from the call that ended the shot.
            attacking = _isAttack;
            players[attackIndex].LoseFury();
            Proxy.SendWeapEnd(damage, hitPart);
        }

        public override void ArrowOverTheScene()
        {
            LookatAnother(false);
        }

        public void CalculateHp(int _remainderHp, int _damage)
        {
            var _def = 1 - attackIndex;
            PlayerInfo _info = players[_def].myPlayerInfo;
            // BeHit gets the gap between local health and the server's figure. For example, Hp 80
            // with a remainder of 65 passes 15, while the HUD shows the server's _damage.
            _info.BeHit(_info.Hp - _remainderHp);
            myGameHpPanel.ShowLoseHp(player_gs[_def].transform.position, _damage);
            ShowHp(_def);
        }

        public override void UseSkill()
        {
            Proxy.SendUseSkill(GameDataManager.Instance.SkillId);
        }

        public void UseSkillResult(int _skillId, int _seed)
        {
            players[attackIndex].UseSkill(_skillId, _seed);
            // The seed comes from the server, so both clients run the skill with the same random
            // value.
            ShowHp(attackIndex);
        }

        public override void SendOneChat(int _id)
        {
            Proxy.SendChat(_id);
        }

        public void GetChatResult(long _userId, int _id)
        {
            ShowWords(Index(_userId), _id);
        }

        public void SendDeath(int _type, long _userId)
        {
            Proxy.SendDeath(_type, _userId);
        }

        public override void GameOver(long _winUserId)
        {
            if (curGameState == GameState.Game_End)
            {
                return;
            }
            // The flag is true when the server's winner is the local user. EndGame gets "1" here,
            // where the PVE module passes "0".
            EndGame(_winUserId == GameDataManager.Instance.UserId, "1");
        }
    }
}
