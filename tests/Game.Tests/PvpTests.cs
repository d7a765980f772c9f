/*
 * Drives the game through the test harness against a second player that talks the server's wire
 * protocol over a raw TCP socket, so each test checks both what the game sends and how it reacts
 * to what the other side sends. Peer connects to the login module's server port, joins matching
 * only after the game has asked, and reads and writes length-prefixed frames. Match brings both
 * into a PVP scene with the game seated first, and most tests start from it. The harness only
 * advances the game when stepped, so every wait on the peer also steps frames. The last test
 * reaches private listeners through reflection.
 */
using System;
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Reflection;
using Game.Core.GameData;
using Game.Core.Net;
using Game.Core.Scene;
using Game.GameModule;
using Game.Module.Hall;
using Game.Module.Login;
using Game.Module.Player;
using Google.Protobuf;
using Msg;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Harness;

namespace Game.Tests
{
    // The other player: a plain socket client.
    sealed class Peer
    {
        /// <summary>
        /// Fixed user id for the peer; seat, turn, chat and winner ids are all compared against it.
        /// </summary>
        public const long Id = 99001;
        /// <summary>
        /// Connects as soon as a Peer is constructed, to the port the login module holds, so
        /// StartGame has to run before any Peer is made.
        /// </summary>
        readonly NetworkStream stream = new TcpClient("127.0.0.1", LoginModule.Instance.ServerPort).GetStream();

        // The game's request lands first, so the game is Players[0].
        public Peer()
        {
            // Waiting until a user is queued puts the game's matching request ahead of the peer's,
            // which is what makes the game Players[0].
            StepUntilAUserWaits();
            Send(4, new StartMatchingReq { UserId = Id });
        }

        /// <summary>
        /// Frame layout: a 4-byte big-endian length that counts the command id plus the body, a
        /// 2-byte big-endian command id, then the protobuf body. A 10-byte body gives a 16-byte
        /// frame whose length field reads 12.
        /// </summary>
        public void Send(int cmd, IMessage msg)
        {
            byte[] body = msg.ToByteArray(), f = new byte[6 + body.Length];
            BinaryPrimitives.WriteInt32BigEndian(f, body.Length + 2);
            // The command id is cast to 16 bits, so only values up to 65535 survive.
            BinaryPrimitives.WriteUInt16BigEndian(f.AsSpan(4), (ushort)cmd);
            body.CopyTo(f, 6);
            stream.Write(f);
        }

        // Steps the game until a frame with this command id reaches the peer; earlier ones are dropped.
        public T Wait<T>(int cmd) where T : IMessage<T>, new()
        {
            byte[] f;
            do
            {
                // The game runs only when stepped, so it is stepped until bytes arrive; the reads
                // below would otherwise block with nothing ever sent.
                StepUntil(() => stream.DataAvailable);
                stream.ReadExactly(f = new byte[4]);
                // The second buffer holds the command id and body; frames whose first two bytes
                // are another id are read in full and dropped by the loop.
                stream.ReadExactly(f = new byte[BinaryPrimitives.ReadInt32BigEndian(f)]);
            } while ((f[0] << 8 | f[1]) != cmd);
            // Parsing starts at offset 2 to skip the command id.
            return new MessageParser<T>(() => new T()).ParseFrom(f, 2, f.Length - 2);
        }
    }

    public class PvpTests
    {
        static PVPGameModule Pvp => PVPGameModule.Instance;
        static long Me => GameDataManager.Instance.UserId;

        static string Txt(string path) => Find<Text>(path).text;

        // The game presses PVP first, so it is Players[0]: the left seat and the first turn.
        static Peer Match()
        {
            // Order matters: the game presses PVP, then the peer joins and receives the match
            // result (5), the scene switches, the game's position arrives (22), the peer sends
            // ready (8), and the turn change (18) follows.
            StartGame();
            Click("btnPVP");
            Assert.NotNull(Find("ViewLayer/MatchPanel"));
            var peer = new Peer();
            var res = peer.Wait<StartMatchingRes>(5);
            StepUntil(() => AppSceneManager.Instance.CurrentSceneType == SceneType.PVPGameScene);
            var pos = peer.Wait<SynchronizationPositionBroadcast>(22);
            peer.Send(8, new GameUserReadyReq { IsReady = true });
            var turn = peer.Wait<ChangeActivityUserBroadcast>(18);
            // Waits for both the attacker id and the weapon button, since the turn can be known
            // before the button exists.
            StepUntil(() => Pvp.AttackUserId == Me && Find("weaponBtn") != null);

            Assert.Null(Find("MatchPanel"));
            Assert.Equal(GameType.Game_PVP, GameDataManager.Instance.curGameType);
            var persons = GameModuleDataManager.Instance.allPersons;
            // The game is both the first local person and the first player in the peer's match
            // result, which confirms the seat order.
            Assert.Equal(new[] { Me, Peer.Id, Me }, new[] { persons[0].userId, persons[1].userId, res.Players[0].UserId });
            Assert.Equal(res.Players[1].PersonaId, persons[1].userPersonId);
            // The position the peer receives is the left seat's x.
            Assert.Equal(Find("left").transform.position.x, pos.PositionX);
            Assert.Equal(Me, turn.NextUserId);
            Assert.Equal(GameDataManager.Instance.UserName, Txt("curPlayer/userId"));
            // The wind label shows the broadcast's wind type as an integer.
            Assert.Equal(turn.WindType, int.Parse(Txt("curPlayer/wind")));
            return peer;
        }

        /// <summary>
        /// Presses at (400,300) and drags to (250,250) over two frames without releasing; the
        /// caller decides when to release.
        /// </summary>
        static void Aim()
        {
            Input.SetMousePosition(new Vector3(400, 300));
            Input.PressMouse();
            Step(Frame);
            Input.SetMousePosition(new Vector3(250, 250));
            Step(Frame);
        }

        [Fact]
        public void BothMatchIntoOneGameAndTheFirstPlayerStarts() => Match();

        [Fact]
        public void APositionThatComesWithTheMatchWaitsForTheScene()
        {
            StartGame();
            Click("btnPVP");
            var peer = new Peer();
            // Sent before the game has left the hall, so the position has to be held until the
            // scene exists and then applied to the peer's seat.
            peer.Send(21, new SynchronizationPositionReq { PositionX = 15, UserId = Peer.Id });
            // 匹配结果和对手的站位在同一帧里处理
            System.Threading.Thread.Sleep(300);
            StepUntil(() => AppSceneManager.Instance.CurrentSceneType == SceneType.PVPGameScene);
            StepUntil(() => Find("right").transform.position.x == 15, 3);
        }

        [Fact]
        public void TheAttackersActionsPlayOnBoth()
        {
            var peer = Match();
            // Weapon item 0 broadcasts a change (15) and sets weapon id 3 locally; the skill
            // button broadcasts (26); a peer position moves the right seat to 15.
            Click("weaponBtn");
            Click("weaponGrid/item_0");
            Assert.Equal(Me, peer.Wait<ChangeWeaponsBroadcast>(15).UserId);
            StepUntil(() => GameModuleDataManager.Instance.allPersons[0].useWeaponId == 3);
            Click("Guide/Skill");
            peer.Wait<UseSkillBroadcast>(26);
            peer.Send(21, new SynchronizationPositionReq { PositionX = 15, UserId = Peer.Id });
            StepUntil(() => Find("right").transform.position.x == 15);

            Step(1.5f);
            Assert.True(Find<PlayerRigController>("left").useSkill);
            Aim();
            // The aim drag is broadcast as a precondition (11) with a positive rotation before the
            // mouse is released.
            Assert.True(peer.Wait<PreconditioningBroadcast>(11).RotateX > 0);
            StepUntil(() => Find("GameHpPanel/showAngle") != null);
            Input.ReleaseMouse();
            peer.Wait<ShootArrowBroadcast>(13);
            StepUntil(() => Pvp.curArrow != null);
            // Uses the weapon skill on the flying arrow at its current position; the arrow
            // splitting into two is the visible result on the game side.
            Singleton<PvPGameProxy>.Instance.SendUseWeaponSkill(Pvp.curArrow.transform.position, 1, Vector3.right);
            StepUntil(() => Pvp.splitNum == 2);
        }

        /// <summary>
        /// Fill of seat i's bar, from 0 to 1: after losing 30 the server reports 70 left and the
        /// bar reads 0.7.
        /// </summary>
        static float Hp(int i) => Find<Image>("hpItem_" + i + "/hp").fillAmount;

        [Fact]
        public void OnlyTheAttackerReportsDamageAndTheServersHpCounts()
        {
            var peer = Match();
            // LoseHp applies the damage and LookatAnother(true) ends the shot, after which the
            // server's remainder drives the bar.
            Pvp.LoseHp(30, 2);
            Pvp.LookatAnother(true);
            Assert.Equal(70, peer.Wait<CalculationDamageBroadcast>(17).RemainderHp);
            StepUntil(() => Hp(1) == 0.7f);
            Assert.Equal(Peer.Id, peer.Wait<ChangeActivityUserBroadcast>(18).NextUserId);
            StepUntil(() => Pvp.AttackUserId == Peer.Id && Find("roundBack") != null);

            // not the attacker: not sent, else the peer would lose here
            Singleton<PvPGameProxy>.Instance.SendWeapEnd(500);
            // The peer's own report of 20 is what lowers the game's bar to 0.8.
            peer.Send(16, new CalculationDamageReq { Damage = 20 });
            peer.Wait<ChangeActivityUserBroadcast>(18);
            // its own copy of the peer's weapon lands after the next turn is known: not its shot
            StepUntil(() => Hp(0) == 0.8f);
            Pvp.LookatAnother(false);
            StepUntil(() => Hp(0) == 0.8f && Pvp.AttackUserId == Me);
            // A loss of 100 ends the game with the game as winner, and the end panel shows one win
            // at a 100 percent rate.
            Pvp.LoseHp(100);
            Pvp.LookatAnother(true);
            Assert.Equal(Me, peer.Wait<GameEndBroadcast>(19).WinUserId);
            StepUntil(() => Find("GameEndPanel/winBack") != null);
            Assert.Equal("胜场：1", Txt("winBack/winnum/Text"));
            Assert.Equal("胜率：100%", Txt("winBack/winvalue/winValue"));
            Click("winBack/Main");
            StepUntil(() => Find("HallPanel") != null);
        }

        [Fact]
        public void OnlyTheDyingPlayerReportsADeath()
        {
            var peer = Match();
            // the other one's death is its own to report, else the game would win here
            Find<PlayerRigController>("right").InTrap();
            // Only the game's own seat falling into a trap ends the match, and the peer then wins.
            Find<PlayerRigController>("left").InTrap();
            Assert.Equal(Peer.Id, peer.Wait<GameEndBroadcast>(19).WinUserId);
            StepUntil(() => Find("GameEndPanel/loseBack") != null);
            Assert.Equal("胜率：0%", Txt("loseBack/winvalue/winValue"));
        }

        [Fact]
        public void QuickChatShowsInTheSpeakersSeatOnBoth()
        {
            var peer = Match();
            // Dialog item 2 is broadcast (28) with the game's id; the peer's message 4 lands in
            // the second toast and the game's in the first.
            Click("chatBtn/chat");
            Click("dialogItem (2)");
            Assert.Equal(Me, peer.Wait<GameChatBroadcast>(28).UserId);
            peer.Send(27, new GameChatReq { MessageId = 4, UserId = Peer.Id });
            StepUntil(() => Find("toastItem (1)/toastItem/words") != null);
            Assert.Equal("手下留情！", Txt("toastItem (0)/toastItem/words"));
            Assert.Equal("哈哈哈！", Txt("toastItem (1)/toastItem/words"));
        }

        [Fact]
        public void AloneTheMatchIsAgainstTheComputer()
        {
            // With no peer the match falls back to the computer in a PVE scene: no pause button,
            // the aim shows a direction but no best direction, and the turn passes once the round
            // time runs out.
            StartGame();
            Click("btnPVP");
            StepUntil(() => AppSceneManager.Instance.CurrentSceneType == SceneType.PVEGameScene);
            Assert.Equal(GameType.Game_PVE_like_PVP, GameDataManager.Instance.curGameType);
            StepUntil(() => Find("TimeParent") != null && PVEGameModule.Instance.AttackUserId == Me);
            Assert.Null(Find("pauseBtn"));
            Step(1.5f);
            Aim();
            Assert.NotNull(Find("GameHpPanel/Direction"));
            Assert.Null(Find("GameHpPanel/BestDirection"));
            Step(Game.Core.Const.AppConst.RoundTime + 1);
            Assert.NotEqual(Me, PVEGameModule.Instance.AttackUserId);
            Input.ReleaseMouse();
        }

        static void Call(object proxy, string listener, int cmd, IMessage body)
        {
            // Calls a private listener by name with a command id and a response wrapping the
            // serialized body, the same arguments the network layer passes.
            proxy.GetType().GetMethod(listener, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(proxy, new object[] { (ushort)cmd, new GameResponse { ProtobufBody = body.ToByteArray() } });
        }

        [Fact]
        public void ListenersIgnoreAnotherCommandId()
        {
            // Each listener is handed a command id other than its own and must leave state
            // untouched: 18 to the game-end listener, 4 to the match-response listener.
            Reset();
            Call(new PvPGameProxy(), "NotifyGameEnd", 18, new GameEndBroadcast { WinUserId = 1 });
            Assert.Equal(GameState.Game_Normal, Pvp.curGameState);
            Call(new HallProxy(), "StartMatchResponse", 4, new StartMatchingRes { IsComputer = true, Players = { new MatchPlayer(), new MatchPlayer() } });
            Assert.Empty(GameModuleDataManager.Instance.allPersons);
        }
    }
}
