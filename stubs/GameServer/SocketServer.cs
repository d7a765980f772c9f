// Stand-in for the game's servers: the game socket (matching, ready, turns, damage, relayed match actions).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Google.Protobuf;
using Msg;

namespace GameServer
{
    sealed class SocketServer
    {
        /// <summary>One client connection; it belongs to the user named in its last StartMatchingReq.</summary>
        sealed class Conn
        {
            public TcpClient Client;
            public NetworkStream Stream;
            public long UserId;
            public Room Room;
            public int Number;
        }

        /// <summary>Two players in a fixed order: [0] the one who waited first, [1] the other.</summary>
        sealed class Room
        {
            public Conn[] Conns = new Conn[2];
            public long[] Ids = new long[2];
            public int[] Hp = new int[2];
            public bool[] Ready = new bool[2];
            public bool Closed;
            public int Index(Conn c) => Conns[0] == c ? 0 : 1;
        }

        readonly Store store;
        readonly float computerAfter;
        readonly TcpListener listener;
        readonly Timer timer;
        readonly List<Conn> conns = new List<Conn>();
        readonly List<(Conn conn, DateTime since)> waiting = new List<(Conn, DateTime)>();
        readonly Random random = new Random();
        long nextComputerId;
        int connCount;
        bool stopped;

        public SocketServer(Store store, int port, float computerAfter)
        {
            this.store = store;
            this.computerAfter = computerAfter;
            lock (store) nextComputerId = (int)store.Data["first_computer_id"];
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(AcceptLoop) { IsBackground = true, Name = "GameServer socket" }.Start();
            timer = new Timer(_ => MatchComputers(), null, 100, 100);
        }

        public void Stop()
        {
            lock (store)
            {
                stopped = true;
                timer.Dispose();
                try { listener.Stop(); } catch (Exception) { }
                foreach (Conn c in conns) c.Client.Close();
                conns.Clear();
                waiting.Clear();
            }
        }

        void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                client.NoDelay = true;
                var conn = new Conn { Client = client, Stream = client.GetStream(), Number = Interlocked.Increment(ref connCount) };
                lock (store)
                {
                    if (stopped) { client.Close(); return; }
                    conns.Add(conn);
                }
                ServerHost.Log($"socket #{conn.Number} connected");
                new Thread(() => ReadLoop(conn)) { IsBackground = true }.Start();
            }
        }

        void ReadLoop(Conn conn)
        {
            try
            {
                var head = new byte[4];
                while (true)
                {
                    conn.Stream.ReadExactly(head, 0, 4);
                    int length = (head[0] << 24) | (head[1] << 16) | (head[2] << 8) | head[3];
                    if (length < 2 || length > 1 << 20) throw new IOException("bad frame length " + length);
                    var frame = new byte[length];
                    conn.Stream.ReadExactly(frame, 0, length);
                    int cmd = (frame[0] << 8) | frame[1];
                    var body = new ReadOnlySpan<byte>(frame, 2, length - 2);
                    lock (store) Handle(conn, cmd, body);
                }
            }
            catch (Exception e)
            {
                lock (store)
                {
                    ServerHost.Log($"socket #{conn.Number} (user {conn.UserId}) disconnected: {e.GetType().Name}");
                    conns.Remove(conn);
                    waiting.RemoveAll(w => w.conn == conn);
                    LeaveRoom(conn);
                }
                conn.Client.Close();
            }
        }

        static void Send(Conn conn, int cmd, IMessage msg)
        {
            byte[] body = msg.ToByteArray();
            int length = body.Length + 2;
            var frame = new byte[length + 4];
            frame[0] = (byte)(length >> 24); frame[1] = (byte)(length >> 16); frame[2] = (byte)(length >> 8); frame[3] = (byte)length;
            frame[4] = (byte)(cmd >> 8); frame[5] = (byte)cmd;
            body.CopyTo(frame, 6);
            try { conn.Stream.Write(frame, 0, frame.Length); }
            catch (Exception e) { ServerHost.Log($"socket #{conn.Number} send {cmd} failed: {e.Message}"); }
        }

        static void SendBoth(Room room, int cmd, IMessage msg)
        {
            foreach (Conn c in room.Conns) if (c != null) Send(c, cmd, msg);
        }

        void Handle(Conn conn, int cmd, ReadOnlySpan<byte> body)
        {
            ServerHost.Log($"socket #{conn.Number} (user {conn.UserId}) cmd {cmd}");
            if (cmd == 4) { StartMatching(conn, StartMatchingReq.Parser.ParseFrom(body)); return; }
            Room room = conn.Room;
            if (room == null || room.Closed)
            {
                ServerHost.Log($"socket #{conn.Number} cmd {cmd} ignored: not in a match");
                return;
            }
            int me = room.Index(conn);
            long myId = room.Ids[me], otherId = room.Ids[1 - me];
            switch (cmd)
            {
                case 8:
                    room.Ready[me] = true;
                    if (room.Ready[0] && room.Ready[1])
                    {
                        SendBoth(room, 9, new GameUserReadyBroadcast());
                        NextTurn(room, room.Ids[0], 1);
                    }
                    break;
                case 10:
                    var pre = PreconditioningReq.Parser.ParseFrom(body);
                    SendBoth(room, 11, new PreconditioningBroadcast { RotateX = pre.RotateX, RotateY = pre.RotateY, CameraView = pre.CameraView });
                    break;
                case 12:
                    var shoot = ShootArrowReq.Parser.ParseFrom(body);
                    SendBoth(room, 13, new ShootArrowBroadcast { RotateX = shoot.RotateX, RotateY = shoot.RotateY, Power = shoot.Power });
                    break;
                case 14:
                    var weapon = ChangeWeaponsReq.Parser.ParseFrom(body);
                    SendBoth(room, 15, new ChangeWeaponsBroadcast { UserId = myId, WeaponId = weapon.WeaponId });
                    break;
                case 16:
                    var damage = CalculationDamageReq.Parser.ParseFrom(body);
                    int defender = 1 - me;
                    room.Hp[defender] = Math.Max(0, room.Hp[defender] - damage.Damage);
                    SendBoth(room, 17, new CalculationDamageBroadcast { UserId = otherId, Damage = damage.Damage, RemainderHp = room.Hp[defender], HitPart = damage.HitPart });
                    if (room.Hp[defender] == 0) EndGame(room, myId);
                    else NextTurn(room, otherId, 0);
                    break;
                case 20:
                    var dead = UsersDeadReq.Parser.ParseFrom(body);
                    EndGame(room, dead.DeadUserId == otherId ? myId : otherId);
                    break;
                case 21:
                    var pos = SynchronizationPositionReq.Parser.ParseFrom(body);
                    SendBoth(room, 22, new SynchronizationPositionBroadcast { PositionX = pos.PositionX, PositionY = pos.PositionY, UserId = pos.UserId != 0 ? pos.UserId : myId });
                    break;
                case 23:
                    var split = ArrowSplitReq.Parser.ParseFrom(body);
                    SendBoth(room, 24, new ArrowSplitBroadcast { PositionX = split.PositionX, PositionY = split.PositionY, Type = split.Type, DirectionX = split.DirectionX, DirectionY = split.DirectionY });
                    break;
                case 25:
                    var skill = UseSkillReq.Parser.ParseFrom(body);
                    SendBoth(room, 26, new UseSkillBroadcast { UserId = myId, SkillId = skill.SkillId, RandomSeed = random.Next() });
                    break;
                case 27:
                    var chat = GameChatReq.Parser.ParseFrom(body);
                    SendBoth(room, 28, new GameChatBroadcast { MessageId = chat.MessageId, UserId = chat.UserId != 0 ? chat.UserId : myId });
                    break;
                default:
                    ServerHost.Log($"socket #{conn.Number} unknown cmd {cmd} ignored");
                    break;
            }
        }

        MatchPlayer Player(long userId)
        {
            User user = store.Find(userId);
            int persona = user?.PersonaId ?? (int)store.Data["new_user"]["persona_id"];
            return new MatchPlayer
            {
                UserId = userId,
                UserName = user?.Name ?? (string)store.Data["new_user"]["user_name"] + userId,
                PersonaId = persona,
                WeaponId = store.MainWeapon(persona),
            };
        }

        void StartMatching(Conn conn, StartMatchingReq req)
        {
            LeaveRoom(conn);
            conn.UserId = req.UserId;
            waiting.RemoveAll(w => w.conn == conn);
            int other = waiting.FindIndex(w => w.conn.UserId != conn.UserId);
            if (other < 0)
            {
                waiting.Add((conn, DateTime.UtcNow));
                ServerHost.Log($"user {conn.UserId} waiting");
                return;
            }
            Conn first = waiting[other].conn;
            waiting.RemoveAt(other);
            var room = new Room();
            room.Conns[0] = first; room.Conns[1] = conn;
            var res = new StartMatchingRes { Code = 0, IsComputer = false };
            for (int i = 0; i < 2; i++)
            {
                room.Conns[i].Room = room;
                room.Ids[i] = room.Conns[i].UserId;
                MatchPlayer p = Player(room.Ids[i]);
                room.Hp[i] = store.PersonaHp(p.PersonaId);
                res.Players.Add(p);
            }
            ServerHost.Log($"match {room.Ids[0]} vs {room.Ids[1]}");
            SendBoth(room, 5, res);
        }

        /// <summary>Users waiting longer than --computer-after get a computer opponent; the game is then played locally.</summary>
        void MatchComputers()
        {
            lock (store)
            {
                if (stopped) return;
                DateTime now = DateTime.UtcNow;
                for (int i = waiting.Count - 1; i >= 0; i--)
                {
                    if ((now - waiting[i].since).TotalSeconds < computerAfter) continue;
                    Conn conn = waiting[i].conn;
                    waiting.RemoveAt(i);
                    int persona = random.Next(1, 5);
                    long computerId = nextComputerId++;
                    var res = new StartMatchingRes { Code = 0, IsComputer = true };
                    res.Players.Add(Player(conn.UserId));
                    res.Players.Add(new MatchPlayer
                    {
                        UserId = computerId,
                        UserName = (string)store.Data["new_user"]["user_name"] + random.Next(10000, 100000),
                        PersonaId = persona,
                        WeaponId = store.MainWeapon(persona),
                    });
                    ServerHost.Log($"match {conn.UserId} vs computer {computerId}");
                    Send(conn, 5, res);
                }
            }
        }

        void NextTurn(Room room, long nextUserId, int gameState)
        {
            SendBoth(room, 18, new ChangeActivityUserBroadcast { NextUserId = nextUserId, GameState = gameState, WindType = random.Next(-4, 5) });
        }

        void EndGame(Room room, long winner)
        {
            ServerHost.Log($"game {room.Ids[0]} vs {room.Ids[1]} won by {winner}");
            SendBoth(room, 19, new GameEndBroadcast { WinUserId = winner });
            room.Closed = true;
            foreach (Conn c in room.Conns) if (c != null && c.Room == room) c.Room = null;
        }

        /// <summary>A player leaving an open match loses it: the other player gets 19 as the winner.</summary>
        void LeaveRoom(Conn conn)
        {
            Room room = conn.Room;
            if (room == null || room.Closed) return;
            int me = room.Index(conn);
            room.Conns[me] = null;
            conn.Room = null;
            EndGame(room, room.Ids[1 - me]);
        }
    }
}
