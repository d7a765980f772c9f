// Stand-in for the game's servers: the entry point (also for in-process tests), the data tables and the users.
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;

namespace GameServer
{
    public static class ServerHost
    {
        /// <summary>Starts the HTTP API and the game socket on 127.0.0.1; Stop() ends both.</summary>
        public static Server Start(int httpPort, int socketPort, float computerAfter = 5f, string dataPath = null)
        {
            var store = new Store(dataPath ?? FindData());
            var server = new Server(store, new HttpApi(store, httpPort, socketPort), new SocketServer(store, socketPort, computerAfter));
            Log($"http on 127.0.0.1:{httpPort}, socket on 127.0.0.1:{socketPort}, computer after {computerAfter}s");
            return server;
        }

        static string FindData()
        {
            string path = Path.Combine(AppContext.BaseDirectory, "data.json");
            if (File.Exists(path)) return path;
            return Path.Combine(Path.GetDirectoryName(typeof(ServerHost).Assembly.Location) ?? ".", "data.json");
        }

        internal static void Log(string line) => Console.WriteLine("[GameServer] " + line);
    }

    public sealed class Server
    {
        public readonly Store Store;
        readonly HttpApi http;
        readonly SocketServer socket;

        internal Server(Store store, HttpApi http, SocketServer socket)
        {
            Store = store; this.http = http; this.socket = socket;
        }

        public void Stop()
        {
            http.Stop();
            socket.Stop();
            ServerHost.Log("stopped");
        }
    }

    public sealed class User
    {
        public long Id;
        public string DeviceId, Name, Image;
        public int Gold, Diamonds, Level, NowExp, UpgradeExp, WinTime, GameTime, PersonaId, SkillId;
        public bool CanSignIn;
        public HashSet<int> OwnedPersonas = new HashSet<int>();
    }

    /// <summary>The tables from data.json and the users in memory (keyed by device id). Callers lock it.</summary>
    public sealed class Store
    {
        public readonly JsonData Data;
        public readonly Dictionary<int, JsonData> Personas = new Dictionary<int, JsonData>();
        readonly Dictionary<string, User> byDevice = new Dictionary<string, User>();
        readonly Dictionary<long, User> byId = new Dictionary<long, User>();
        long nextUserId;

        public Store(string dataPath)
        {
            Data = JsonMapper.ToObject(File.ReadAllText(dataPath));
            foreach (JsonData p in Data["personas"]) Personas[(int)p["persona_id"]] = p;
            nextUserId = (int)Data["first_user_id"];
        }

        public int Int(string section, string key) => (int)Data[section][key];

        /// <summary>The user of this device; made with the starting values on its first login.</summary>
        public User Login(string deviceId, out bool isNew)
        {
            isNew = !byDevice.TryGetValue(deviceId, out User user);
            if (!isNew) return user;
            JsonData n = Data["new_user"];
            user = new User
            {
                Id = nextUserId++, DeviceId = deviceId, Image = (string)n["user_image"],
                Gold = (int)n["user_gold"], Diamonds = (int)n["user_diamonds"], Level = (int)n["user_level"],
                NowExp = (int)n["now_exp"], UpgradeExp = (int)n["upgrade_exp"], PersonaId = (int)n["persona_id"],
                SkillId = (int)n["skill_id"], CanSignIn = (bool)n["can_sign_in"],
            };
            user.Name = (string)n["user_name"] + user.Id;
            foreach (JsonData p in n["owned_personas"]) user.OwnedPersonas.Add((int)p);
            byDevice[deviceId] = user;
            byId[user.Id] = user;
            return user;
        }

        public User Find(long userId) => byId.TryGetValue(userId, out User u) ? u : null;

        public int PersonaHp(int personaId) => Personas.TryGetValue(personaId, out JsonData p) ? (int)p["persona_hp"] : 100;

        public int MainWeapon(int personaId) => Personas.TryGetValue(personaId, out JsonData p) ? (int)p["main_weapon_id"] : 5;
    }
}
