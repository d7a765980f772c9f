extern alias server;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Game.Core;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine stand-in is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Runs the game as the player does: a fresh device, the servers' stand-in in this process,
    /// GameMain on a new root object, frames stepped until something has happened.
    /// </summary>
    public static class Harness
    {
        public const float Frame = 1 / 30f;
        static server::GameServer.Server gameServer;

        static readonly Type[] singletonTypes = { typeof(Singleton<>), typeof(MonoSingleton<>), typeof(Game.GameModule.GameModuleSingleton<>) };

        public static void EnsureServer()
        {
            if (gameServer != null)
            {
                return;
            }
            int httpPort = FreePort();
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", string.Format("http://127.0.0.1:{0}/", httpPort));
            gameServer = server::GameServer.ServerHost.Start(httpPort, FreePort(), 2f);
        }

        /// <summary>Steps until the servers' stand-in holds a user waiting for an opponent.</summary>
        public static void StepUntilAUserWaits()
        {
            object socket = typeof(server::GameServer.Server).GetField("socket", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(gameServer);
            var waiting = (System.Collections.ICollection)socket.GetType().GetField("waiting", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(socket);
            StepUntil(() => waiting.Count > 0);
        }

        static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>A new device: the engine's world, its prefs and every singleton of the game start over.</summary>
        public static void Reset()
        {
            EnsureServer();
            PlayerLoop.Reset();
            foreach (Type type in typeof(GameMain).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
            {
                foreach (Type generic in singletonTypes)
                {
                    Type closed;
                    try
                    {
                        closed = generic.MakeGenericType(type);
                    }
                    catch (ArgumentException)
                    {
                        continue;
                    }
                    FieldInfo field = closed.GetField("instance", BindingFlags.Static | BindingFlags.NonPublic);
                    if (field != null)
                    {
                        field.SetValue(null, null);
                    }
                }
            }
        }

        /// <summary>Starts the game as the player does and steps until the hall has all its data.</summary>
        public static void StartGame(bool skipTutorial = true)
        {
            Reset();
            if (skipTutorial)
            {
                PlayerPrefs.SetInt(Game.Core.Const.AppConst.Key_noob, 1);
            }
            new GameObject("GameMain").AddComponent<GameMain>();
            StepUntil(() => Game.Module.Hall.HallModule.Instance.loadedDataCount == 5 && Find("HallPanel") != null);
            Step(0.2f);
        }

        public static void Step(float seconds)
        {
            for (float t = 0; t < seconds; t += Frame)
            {
                PlayerLoop.Step(Frame);
            }
        }

        /// <summary>Steps frames (letting the network answer in real time) until done, or fails.</summary>
        public static void StepUntil(Func<bool> done, float timeoutSeconds = 15)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.Elapsed.TotalSeconds > timeoutSeconds)
                {
                    throw new Xunit.Sdk.XunitException("timed out waiting");
                }
                PlayerLoop.Step(Frame);
                Thread.Sleep(1);
            }
        }

        /// <summary>The active object whose hierarchy path ends with path.</summary>
        public static GameObject Find(string path)
        {
            return UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
                .FirstOrDefault(g => g.activeInHierarchy && PathOf(g.transform).EndsWith(path));
        }

        public static T Find<T>(string path) where T : Component
        {
            GameObject go = Find(path);
            return go == null ? null : go.GetComponent<T>();
        }

        public static void Click(string path)
        {
            Button button = UnityEngine.Object.FindObjectsOfType<Button>()
                .FirstOrDefault(b => b.gameObject.activeInHierarchy && b.interactable && PathOf(b.transform).EndsWith(path));
            Assert.True(button != null, "no button " + path);
            button.onClick.Invoke();
            Step(0.1f);
        }

        static string PathOf(Transform t)
        {
            string name = t.name.Replace("(Clone)", string.Empty);
            return t.parent == null ? name : PathOf(t.parent) + "/" + name;
        }
    }
}
