/*
 * Runs the persistent game connection. Connect opens a TCP stream and starts a background thread
 * that splits incoming bytes into frames and queues them, while Send writes frames under a lock.
 * DispatchMessages is called each frame from GameMain.Update and handles queued messages on the
 * main thread. It gives each one first to a one-shot reply handler from AddResponse, then to all
 * persistent listeners for the same command id. Dispatching pauses while AppSceneManager reports a
 * scene change, leaving the rest of the queue for later frames.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Google.Protobuf;
using Game.Core.Scene;
using LogFramework;

namespace Game.Core.Net
{
    public delegate void MessageListener(ushort cmdID, GameResponse resp);

    public interface IProxy
    {
        void ProxyAddListener();
    }

    public class GameResponse
    {
        public ushort CmdID;
        public byte[] ProtobufBody;
    }

    /// <summary>
    /// 游戏长连接：帧格式 4 字节大端长度 + 2 字节大端指令号 + protobuf 消息体；
    /// 收到的消息在主线程 DispatchMessages 时分发；要切换场景时，后面的消息留给新场景
    /// </summary>
    public class GameSocket : Singleton<GameSocket>
    {
        private TcpClient client;
        private NetworkStream stream;
        private readonly object sendLock = new object();
        private readonly ConcurrentQueue<GameResponse> received = new ConcurrentQueue<GameResponse>();
        private readonly Dictionary<int, MessageListener> listeners = new Dictionary<int, MessageListener>();
        private readonly Dictionary<int, MessageListener> responses = new Dictionary<int, MessageListener>();

        public void Connect(string ip, int port)
        {
            client = new TcpClient();
            // Blocks until connected and throws if the connection fails; the receive thread starts
            // only after that.
            client.Connect(ip, port);
            stream = client.GetStream();
            LogController.Log(this, string.Format("连接服务器 {0}:{1}", ip, port));
            Thread thread = new Thread(Receive);
            // As a background thread it does not keep the process alive on exit.
            thread.IsBackground = true;
            thread.Start(stream);
        }

        public void Send(ushort cmdID, IMessage msg)
        {
            if (stream == null)
            {
                LogController.LogError(this, "还没有连接服务器 " + cmdID);
                return;
            }
            byte[] body = msg.ToByteArray();
            byte[] frame = new byte[6 + body.Length];
            // The length counts the 2-byte command id plus the body: a 3-byte body with command
            // 258 gives length 5 and the frame bytes 00 00 00 05 01 02 followed by the body.
            int length = body.Length + 2;
            frame[0] = (byte)(length >> 24);
            frame[1] = (byte)(length >> 16);
            frame[2] = (byte)(length >> 8);
            frame[3] = (byte)length;
            frame[4] = (byte)(cmdID >> 8);
            frame[5] = (byte)cmdID;
            Buffer.BlockCopy(body, 0, frame, 6, body.Length);
            // The lock stops frames from concurrent senders interleaving on the stream.
            lock (sendLock)
            {
                stream.Write(frame, 0, frame.Length);
            }
        }

        public void AddListener(int cmdID, MessageListener listener)
        {
            MessageListener old;
            listeners.TryGetValue(cmdID, out old);
            listeners[cmdID] = old + listener;
        }

        /// <summary>
        /// 请求的回复只处理一次
        /// </summary>
        public void AddResponse(int cmdID, MessageListener listener)
        {
            // A new handler for the same id replaces any one still pending.
            responses[cmdID] = listener;
        }

        public void DispatchMessages()
        {
            GameResponse resp;
            while (!AppSceneManager.Instance.SceneChanging && received.TryDequeue(out resp))
            {
                MessageListener listener;
                if (responses.TryGetValue(resp.CmdID, out listener))
                {
                    // Removed before the call, so a handler that registers a fresh response for
                    // the same id keeps it.
                    responses.Remove(resp.CmdID);
                    listener(resp.CmdID, resp);
                }
                if (listeners.TryGetValue(resp.CmdID, out listener) && listener != null)
                {
                    listener(resp.CmdID, resp);
                }
            }
        }

        private void Receive(object state)
        {
            NetworkStream s = (NetworkStream)state;
            byte[] head = new byte[4];
            try
            {
                while (true)
                {
                    ReadAll(s, head);
                    // Reverses the big-endian length encoding that Send writes.
                    int length = (head[0] << 24) | (head[1] << 16) | (head[2] << 8) | head[3];
                    byte[] data = new byte[length];
                    ReadAll(s, data);
                    GameResponse resp = new GameResponse();
                    resp.CmdID = (ushort)((data[0] << 8) | data[1]);
                    resp.ProtobufBody = new byte[length - 2];
                    Buffer.BlockCopy(data, 2, resp.ProtobufBody, 0, length - 2);
                    received.Enqueue(resp);
                }
            }
            catch (Exception e)
            {
                // Any read failure, including end of stream, ends the receive thread after this
                // log line.
                LogController.LogWorning(this, "连接断开 " + e.Message);
            }
        }

        private static void ReadAll(NetworkStream s, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                // Read can return fewer bytes than asked, so the loop repeats until the buffer is
                // full; a result of 0 means the peer closed the connection.
                int n = s.Read(buffer, read, buffer.Length - read);
                if (n <= 0)
                {
                    throw new EndOfStreamException();
                }
                read += n;
            }
        }
    }
}
