using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Game.Core.GameData;
using Game.Core.Net;
using Game.Core.Scene;
using Game.GameModule;
using Game.Module.Hall;
using Google.Protobuf;
using Msg;
using UnityEngine;
using Xunit;
using static Game.Tests.Harness;

namespace Game.Tests
{
    /// <summary>The other player: a plain socket client.</summary>
    sealed class Peer
    {
        public const long Id = 99001;
        readonly NetworkStream stream;
        readonly ConcurrentQueue<(int cmd, byte[] body)> got = new ConcurrentQueue<(int, byte[])>();

        public Peer()
        {
            stream = new TcpClient("127.0.0.1", Game.Module.Login.LoginModule.Instance.ServerPort).GetStream();
            new Thread(() =>
            {
                var head = new byte[4];
                while (true)
                {
                    try { stream.ReadExactly(head, 0, 4); } catch { return; }
                    var frame = new byte[(head[0] << 24) | (head[1] << 16) | (head[2] << 8) | head[3]];
                    stream.ReadExactly(frame, 0, frame.Length);
                    got.Enqueue(((frame[0] << 8) | frame[1], frame[2..]));
                }
            }) { IsBackground = true }.Start();
            Send(4, new StartMatchingReq { UserId = Id });
        }

        public void Send(int cmd, IMessage msg)
        {
            byte[] body = msg.ToByteArray();
            var frame = new byte[6 + body.Length];
            int n = body.Length + 2;
            frame[0] = (byte)(n >> 24); frame[1] = (byte)(n >> 16); frame[2] = (byte)(n >> 8); frame[3] = (byte)n;
            frame[4] = (byte)(cmd >> 8); frame[5] = (byte)cmd;
            body.CopyTo(frame, 6);
            stream.Write(frame);
        }

        /// <summary>Steps the game until the next frame with this command id reaches the peer; earlier ones are dropped.</summary>
        public T Wait<T>(int cmd) where T : IMessage<T>, new()
        {
            byte[] body = null;
            StepUntil(() => got.TryDequeue(out var f) && f.cmd == cmd && (body = f.body) != null);
            return new MessageParser<T>(() => new T()).ParseFrom(body);
        }
    }

    public class PvpTests
    {
        static PVPGameModule Pvp => PVPGameModule.Instance;
        static long Me => GameDataManager.Instance.UserId;

        /// <summary>The game presses PVP first, so it is Players[0]: the left seat and the first turn.</summary>
        static (Peer, ChangeActivityUserBroadcast) Match()
        {
            StartGame();
            Click("btnPVP");
            Assert.NotNull(Find("MatchPanel"));
            var peer = new Peer();
            var res = peer.Wait<StartMatchingRes>(5);
            StepUntil(() => AppSceneManager.Instance.CurrentSceneType == SceneType.PVPGameScene);
            peer.Send(8, new GameUserReadyReq { IsReady = true });
            var turn = peer.Wait<ChangeActivityUserBroadcast>(18);
            StepUntil(() => Pvp.AttackUserId == Me && Find("GameHpPanel/weaponBtn") != null);
            Assert.False(res.IsComputer);
            return (peer, turn);
        }

        [Fact]
        public void LoserGetsTheEndPanelAndGoesBackToTheHall()
        {
            var (peer, _) = Match();
            Pvp.LookatAnother(false);
            Assert.Equal(0, peer.Wait<CalculationDamageBroadcast>(17).Damage);
            peer.Wait<ChangeActivityUserBroadcast>(18);
            StepUntil(() => Pvp.AttackUserId == Peer.Id);
            peer.Send(16, new CalculationDamageReq { Damage = 1000, HitPart = 2 });
            StepUntil(() => Find("GameEndPanel/loseBack") != null, 10);
        }
    }
}
