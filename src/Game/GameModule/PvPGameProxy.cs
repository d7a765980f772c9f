/*
 * Bridges the player-versus-player match and the game server: each Send method packs local input
 * into a protobuf request and sends it under an outgoing command id, and each Notify handler
 * parses the matching broadcast and passes its fields on to the PVPGameModule singleton. Replies
 * arrive under the request id plus one (8 gives 9, 10 gives 11, 21 gives 22 and so on), while 18
 * and 19 are only listened for. ProxyAddListener has to run before any broadcast can reach the
 * handlers. Sends of damage and skill use also read PVPGameModule's current attacker to decide
 * whether this client speaks for the turn.
 */
using System;
using UnityEngine;
using LogFramework;
using Game.Core.Net;
using Game.Core.GameData;
using Msg;

namespace Game.GameModule {
    /// <summary>
    /// Holds no state of its own; every call goes through the GameSocket, GameDataManager and
    /// PVPGameModule singletons.
    /// </summary>
    public class PvPGameProxy : IProxy {
        /// <summary>
        /// Binds each broadcast id to its handler; a broadcast whose id has no binding here gets no
        /// handling from this class.
        /// </summary>
        public void ProxyAddListener() {
            LogController.Log(this, "添加监听");
            Singleton<GameSocket>.Instance.AddListener(9, GameUserReadyBroadcast);
            Singleton<GameSocket>.Instance.AddListener(18, NotifyGameStart);
            Singleton<GameSocket>.Instance.AddListener(15, NotifyChangeWeapon);
            Singleton<GameSocket>.Instance.AddListener(11, NotifyChangeAngle);
            Singleton<GameSocket>.Instance.AddListener(13, NotifyThrowWeapon);
            Singleton<GameSocket>.Instance.AddListener(17, NotifyWeapEnd);
            Singleton<GameSocket>.Instance.AddListener(19, NotifyGameEnd);
            Singleton<GameSocket>.Instance.AddListener(22, NotifyPos);
            Singleton<GameSocket>.Instance.AddListener(24, NotifyUseWeaponSkill);
            Singleton<GameSocket>.Instance.AddListener(26, NotifyUseSkill);
            Singleton<GameSocket>.Instance.AddListener(28, NotifyChat);
        }

        /// <summary>
        /// Always reports ready; there is no call that sends a not-ready state.
        /// </summary>
        public void GameUserReady() {
            GameUserReadyReq gameUserReadyReq = new GameUserReadyReq();
            gameUserReadyReq.IsReady = true;
            Singleton<GameSocket>.Instance.Send(8, gameUserReadyReq);
        }

        /// <summary>
        /// Each handler checks the id it was called with against the one it was bound to, logs an
        /// error and drops the message on a mismatch, so a handler wired to the wrong id does
        /// nothing.
        /// </summary>
        private void GameUserReadyBroadcast(ushort cmdID, GameResponse resp) {
            if (cmdID != 9) {
                LogController.LogError(this, "消息指令出错");
                return;
            }
            // Sends the ready broadcast on to the module without reading the response body.
            GameModuleSingleton<PVPGameModule>.Instance.LoadSceneResult();
        }

        private void NotifyGameStart(ushort cmdID, GameResponse resp) {
            if (cmdID != 18) {
                LogController.LogError(this, "消息指令出错");
                return;
            }
            // The body is parsed through the message descriptor's parser, and the result is cast
            // back to the concrete message type.
            ChangeActivityUserBroadcast changeActivityUserBroadcast = (ChangeActivityUserBroadcast)ChangeActivityUserBroadcast.Descriptor.Parser.ParseFrom(resp.ProtobufBody);
            LogController.Log(this, changeActivityUserBroadcast.ToString() + DateTime.Now, ColorType.Green);
            // Hands the module the user who acts next, the new game state and the wind for that
            // turn.
            GameModuleSingleton<PVPGameModule>.Instance.ToNextGame(changeActivityUserBroadcast.NextUserId, changeActivityUserBroadcast.GameState, changeActivityUserBroadcast.WindType);
        }

        /// <summary>
        /// Only x and y are sent, so any z of the position is lost, and the sender tags the message
        /// with its own user id.
        /// </summary>
        public void SendMyPos(Vector3 pos) {
            SynchronizationPositionReq synchronizationPositionReq = new SynchronizationPositionReq();
            synchronizationPositionReq.PositionX = pos.x;
            synchronizationPositionReq.PositionY = pos.y;
            synchronizationPositionReq.UserId = Singleton<GameDataManager>.Instance.UserId;
            Singleton<GameSocket>.Instance.Send(21, synchronizationPositionReq);
        }

        private void NotifyPos(ushort cmdID, GameResponse resp) {
            if (cmdID != 22) {
                LogController.LogError(this, "消息指令出错");
                return;
            }
            // The broadcast carries the user id, so the module can move whichever player it names,
            // not only the remote one.
            SynchronizationPositionBroadcast synchronizationPositionBroadcast = (SynchronizationPositionBroadcast)SynchronizationPositionBroadcast.Descriptor.Parser.ParseFrom(resp.ProtobufBody);
            GameModuleSingleton<PVPGameModule>.Instance.ResetPlayerPos(synchronizationPositionBroadcast.UserId, synchronizationPositionBroadcast.PositionX, synchronizationPositionBroadcast.PositionY);
        }

        /// <summary>
        /// Only the weapon id goes out; the broadcast adds the user id of whoever changed weapon.
        /// </summary>
        public void SendChangeWeapon(int _weaponId) {
            ChangeWeaponsReq changeWeaponsReq = new ChangeWeaponsReq();
            changeWeaponsReq.WeaponId = _weaponId;
            Singleton<GameSocket>.Instance.Send(14, changeWeaponsReq);
        }

        private void NotifyChangeWeapon(ushort cmdID, GameResponse resp) {
            if (cmdID != 15) {
                LogController.LogError(this, "消息指令出错");
                return;
            }
            ChangeWeaponsBroadcast changeWeaponsBroadcast = (ChangeWeaponsBroadcast)ChangeWeaponsBroadcast.Descriptor.Parser.ParseFrom(resp.ProtobufBody);
            LogController.Log(this, changeWeaponsBroadcast.ToString(), ColorType.Green);
            GameModuleSingleton<PVPGameModule>.Instance.ChangeWeaponResult(changeWeaponsBroadcast.UserId, changeWeaponsBroadcast.WeaponId);
        }

        /// <summary>
        /// The force value travels in the CameraView field and comes back as the third argument of
        /// ChangeAngleResult, so both ends must read that field as force.
        /// </summary>
        public void SendChangeAngle(Vector3 _angle, float _force) {
            PreconditioningReq preconditioningReq = new PreconditioningReq();
            preconditioningReq.RotateX = _angle.x;
            preconditioningReq.RotateY = _angle.y;
            preconditioningReq.CameraView = _force;
            Singleton<GameSocket>.Instance.Send(10, preconditioningReq);
        }

        private void NotifyChangeAngle(ushort cmdID, GameResponse resp) {
            if (cmdID != 11) {
                LogController.LogError(this, "消息指令出错");
                return;
            }
            PreconditioningBroadcast preconditioningBroadcast = (PreconditioningBroadcast)PreconditioningBroadcast.Descriptor.Parser.ParseFrom(resp.ProtobufBody);
            GameModuleSingleton<PVPGameModule>.Instance.ChangeAngleResult(preconditioningBroadcast.RotateX, preconditioningBroadcast.RotateY, preconditioningBroadcast.CameraView);
        }

        /// <summary>
        /// Sends only rotation and power, so each client rebuilds the throw from these three
        /// numbers.
        /// </summary>
        public void SendThrowWeapon(Vector3 _angle, float _force) {
            ShootArrowReq shootArrowReq = new ShootArrowReq();
            shootArrowReq.RotateX = _angle.x;
            shootArrowReq.RotateY = _angle.y;
            shootArrowReq.Power = _force;
            Singleton<GameSocket>.Instance.Send(12, shootArrowReq);
        }

        private void NotifyThrowWeapon(ushort cmdID, GameResponse resp) {
            if (cmdID != 13) {
                LogController.LogError(this, "消息指令出错");
                return;
            }
            ShootArrowBroadcast shootArrowBroadcast = (ShootArrowBroadcast)ShootArrowBroadcast.Descriptor.Parser.ParseFrom(resp.ProtobufBody);
            GameModuleSingleton<PVPGameModule>.Instance.ThrowWeaponResult(shootArrowBroadcast.RotateX, shootArrowBroadcast.RotateY, shootArrowBroadcast.Power);
        }

        /// <summary>
        /// As with positions, only the x and y parts of the point and the direction are sent.
        /// </summary>
        public void SendUseWeaponSkill(Vector3 _pos, int type, Vector3 _direction) {
            ArrowSplitReq arrowSplitReq = new ArrowSplitReq();
            arrowSplitReq.PositionX = _pos.x;
            arrowSplitReq.PositionY = _pos.y;
            arrowSplitReq.Type = type;
            arrowSplitReq.DirectionX = _direction.x;
            arrowSplitReq.DirectionY = _direction.y;
            Singleton<GameSocket>.Instance.Send(23, arrowSplitReq);
        }

        private void NotifyUseWeaponSkill(ushort cmdID, GameResponse resp) {
            if (cmdID != 24) {
                LogController.LogError(this, "消息指令出错");
                return;
            }
            ArrowSplitBroadcast arrowSplitBroadcast = (ArrowSplitBroadcast)ArrowSplitBroadcast.Descriptor.Parser.ParseFrom(resp.ProtobufBody);
            // The two-argument Vector3 constructor sets z to 0, so a split sent from (3, 4, 7)
            // comes back as (3, 4, 0).
            Vector3 pos = new Vector3(arrowSplitBroadcast.PositionX, arrowSplitBroadcast.PositionY);
            Vector3 _direction = new Vector3(arrowSplitBroadcast.DirectionX, arrowSplitBroadcast.DirectionY);
            GameModuleSingleton<PVPGameModule>.Instance.UseWeaponSkillResult(pos, arrowSplitBroadcast.Type, _direction);
        }

        /// <summary>
        /// Sends only when the local user is the module's current attacker, so in a turn the
        /// attacking client alone reports damage and other clients drop the call.
        /// </summary>
        public void SendWeapEnd(int _hp, int bodyType = 0) {
            if (Singleton<GameDataManager>.Instance.UserId == GameModuleSingleton<PVPGameModule>.Instance.curAttackUserid) {
                CalculationDamageReq calculationDamageReq = new CalculationDamageReq();
                calculationDamageReq.Damage = _hp;
                calculationDamageReq.HitPart = bodyType;
                Singleton<GameSocket>.Instance.Send(16, calculationDamageReq);
            }
        }

        private void NotifyWeapEnd(ushort cmdID, GameResponse resp) {
            if (cmdID != 17) {
                LogController.LogError(this, "消息指令出错");
                return;
            }
            // The broadcast gives both the damage and the remaining health, so the module does not
            // have to work out health by itself.
            CalculationDamageBroadcast calculationDamageBroadcast = (CalculationDamageBroadcast)CalculationDamageBroadcast.Descriptor.Parser.ParseFrom(resp.ProtobufBody);
            LogController.Log(this, calculationDamageBroadcast.ToString(), ColorType.Green);
            GameModuleSingleton<PVPGameModule>.Instance.CalculateHp(calculationDamageBroadcast.RemainderHp, calculationDamageBroadcast.Damage);
        }

        private void NotifyGameEnd(ushort cmdID, GameResponse resp) {
            if (cmdID != 19) {
                LogController.LogError(this, "消息指令出错");
                return;
            }
            GameEndBroadcast gameEndBroadcast = (GameEndBroadcast)GameEndBroadcast.Descriptor.Parser.ParseFrom(resp.ProtobufBody);
            LogController.Log(this, gameEndBroadcast.ToString(), ColorType.Green);
            // Passes the winner's id to the module's GameOver.
            GameModuleSingleton<PVPGameModule>.Instance.GameOver(gameEndBroadcast.WinUserId);
        }

        /// <summary>
        /// Returns unless the death is the local user's own, so each client reports only its own
        /// death.
        /// </summary>
        public void SendDeath(int type, long userId) {
            if (userId != Singleton<GameDataManager>.Instance.UserId) {
                return;
            }
            UsersDeadReq usersDeadReq = new UsersDeadReq();
            usersDeadReq.DeadType = type;
            usersDeadReq.DeadUserId = userId;
            Singleton<GameSocket>.Instance.Send(20, usersDeadReq);
        }

        /// <summary>
        /// Like SendWeapEnd, this goes out only when the local user is the current attacker.
        /// </summary>
        public void SendUseSkill(int id) {
            if (Singleton<GameDataManager>.Instance.UserId == GameModuleSingleton<PVPGameModule>.Instance.curAttackUserid) {
                UseSkillReq useSkillReq = new UseSkillReq();
                useSkillReq.SkillId = id;
                Singleton<GameSocket>.Instance.Send(25, useSkillReq);
            }
        }

        private void NotifyUseSkill(ushort cmdID, GameResponse resp) {
            if (cmdID != 26) {
                LogController.LogError(this, "消息指令出错");
                return;
            }
            UseSkillBroadcast useSkillBroadcast = (UseSkillBroadcast)UseSkillBroadcast.Descriptor.Parser.ParseFrom(resp.ProtobufBody);
            LogController.Log(this, useSkillBroadcast.ToString(), ColorType.Green);
            // Hands on the skill id together with the random seed from the broadcast.
            GameModuleSingleton<PVPGameModule>.Instance.UseSkillResult(useSkillBroadcast.SkillId, useSkillBroadcast.RandomSeed);
        }

        /// <summary>
        /// Sends only a message id plus the sender's user id, not any chat text.
        /// </summary>
        public void SendChat(int id) {
            GameChatReq gameChatReq = new GameChatReq();
            gameChatReq.MessageId = id;
            gameChatReq.UserId = Singleton<GameDataManager>.Instance.UserId;
            Singleton<GameSocket>.Instance.Send(27, gameChatReq);
        }

        private void NotifyChat(ushort cmdID, GameResponse resp) {
            if (cmdID != 28) {
                LogController.LogError(this, "消息指令出错");
                return;
            }
            GameChatBroadcast gameChatBroadcast = (GameChatBroadcast)GameChatBroadcast.Descriptor.Parser.ParseFrom(resp.ProtobufBody);
            LogController.Log(this, gameChatBroadcast.ToString(), ColorType.Green);
            // The module gets the sender's id and the message id and resolves them itself.
            GameModuleSingleton<PVPGameModule>.Instance.GetChatResult(gameChatBroadcast.UserId, gameChatBroadcast.MessageId);
        }
    }
}
