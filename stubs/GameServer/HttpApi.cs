// Stand-in for the game's servers: the HTTP API (login, hall data, persona change, ads, game results, promo images).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using LitJson;

namespace GameServer
{
    sealed class HttpApi
    {
        /// <summary>A 1x1 PNG for the promotion slots.</summary>
        static readonly byte[] Png = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        sealed class ApiError : Exception { public ApiError(string msg) : base(msg) { } }

        readonly Store store;
        readonly int socketPort;
        readonly HttpListener listener = new HttpListener();
        readonly Thread thread;

        public HttpApi(Store store, int port, int socketPort)
        {
            this.store = store;
            this.socketPort = socketPort;
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            thread = new Thread(Loop) { IsBackground = true, Name = "GameServer http" };
            thread.Start();
        }

        public void Stop()
        {
            try { listener.Stop(); listener.Close(); } catch (Exception) { }
        }

        void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath.TrimStart('/');
            try
            {
                if (path.StartsWith("promo/") && path.EndsWith(".png"))
                {
                    ServerHost.Log($"http GET {path}");
                    Send(ctx, 200, "image/png", Png);
                    return;
                }
                Dictionary<string, string> form = ReadForm(ctx.Request);
                string answer;
                try
                {
                    JsonData data;
                    lock (store) data = Route(path, form);
                    var root = new JsonData();
                    root["code"] = 0;
                    root["data"] = data;
                    answer = root.ToJson();
                    ServerHost.Log($"http {path} ok");
                }
                catch (ApiError e)
                {
                    answer = Error(e.Message);
                    ServerHost.Log($"http {path} error: {e.Message}");
                }
                Send(ctx, 200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(answer));
            }
            catch (Exception e)
            {
                ServerHost.Log($"http {path} failed: {e.Message}");
                try { Send(ctx, 500, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(Error(e.Message))); } catch (Exception) { }
            }
        }

        static string Error(string msg)
        {
            var root = new JsonData();
            root["code"] = 1;
            root["msg"] = msg;
            return root.ToJson();
        }

        static void Send(HttpListenerContext ctx, int status, string type, byte[] body)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }

        /// <summary>The url-encoded form fields of the body, plus those of the query string.</summary>
        static Dictionary<string, string> ReadForm(HttpListenerRequest req)
        {
            var form = new Dictionary<string, string>();
            string body = "";
            if (req.HasEntityBody)
                using (var reader = new StreamReader(req.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            foreach (string text in new[] { req.Url.Query.TrimStart('?'), body })
                foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    int eq = pair.IndexOf('=');
                    string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                    form[key] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
                }
            return form;
        }

        static string Field(Dictionary<string, string> form, string name)
        {
            if (!form.TryGetValue(name, out string value) || value.Length == 0) throw new ApiError("missing field " + name);
            return value;
        }

        static int IntField(Dictionary<string, string> form, string name)
        {
            if (!int.TryParse(Field(form, name), out int value)) throw new ApiError("bad field " + name);
            return value;
        }

        User FindUser(Dictionary<string, string> form)
        {
            if (!long.TryParse(Field(form, "user_id"), out long id)) throw new ApiError("bad field user_id");
            return store.Find(id) ?? throw new ApiError("unknown user " + id);
        }

        JsonData Route(string path, Dictionary<string, string> form)
        {
            switch (path)
            {
                case "api/login": return Login(form);
                case "api/userInfo": return UserInfo(FindUser(form));
                case "api/personas": return Personas(FindUser(form));
                case "api/weapons": FindUser(form); return Copy(store.Data["weapons"]);
                case "api/skills": FindUser(form); return Copy(store.Data["skills"]);
                case "api/tasks": return Tasks(FindUser(form));
                case "api/changePersona": return ChangePersona(FindUser(form), IntField(form, "persona_id"));
                case "api/lookAds": return LookAds(FindUser(form), Field(form, "type"));
                case "api/gameResult": return GameResult(FindUser(form), form);
                default: throw new ApiError("unknown path " + path);
            }
        }

        static JsonData Copy(JsonData data) => JsonMapper.ToObject(data.ToJson());

        JsonData Login(Dictionary<string, string> form)
        {
            User user = store.Login(Field(form, "device_id"), out bool isNew);
            var d = new JsonData();
            d["user_id"] = user.Id;
            d["is_new_user"] = isNew;
            d["server_ip"] = "127.0.0.1";
            d["server_port"] = socketPort;
            return d;
        }

        static JsonData UserInfo(User u)
        {
            var d = new JsonData();
            d["user_id"] = u.Id;
            d["user_name"] = u.Name;
            d["user_image"] = u.Image;
            d["user_gold"] = u.Gold;
            d["user_diamonds"] = u.Diamonds;
            d["user_level"] = u.Level;
            d["now_exp"] = u.NowExp;
            d["upgrade_exp"] = u.UpgradeExp;
            d["win_time"] = u.WinTime;
            d["game_time"] = u.GameTime;
            d["persona_id"] = u.PersonaId;
            d["skill_id"] = u.SkillId;
            d["can_sign_in"] = u.CanSignIn;
            return d;
        }

        JsonData Personas(User u)
        {
            JsonData rows = Copy(store.Data["personas"]);
            foreach (JsonData row in rows) row["is_owned"] = u.OwnedPersonas.Contains((int)row["persona_id"]);
            return rows;
        }

        JsonData Tasks(User u)
        {
            var rows = new JsonData();
            rows.SetJsonType(JsonType.Array);
            foreach (JsonData t in store.Data["tasks"])
            {
                int all = (int)t["All_time"];
                int count = (string)t["counts"] == "win_time" ? u.WinTime : u.GameTime;
                var row = new JsonData();
                row["task_id"] = (int)t["task_id"];
                row["task_name"] = (string)t["task_name"];
                row["All_time"] = all;
                row["finished_time"] = Math.Min(count, all);
                row["is_received"] = false;
                rows.Add(row);
            }
            return rows;
        }

        JsonData ChangePersona(User u, int personaId)
        {
            if (!store.Personas.ContainsKey(personaId)) throw new ApiError("unknown persona " + personaId);
            u.PersonaId = personaId;
            var d = new JsonData();
            d["persona_id"] = personaId;
            return d;
        }

        JsonData LookAds(User u, string type)
        {
            if (type == "ad") u.Diamonds += store.Int("rewards", "ad_diamonds");
            else if (type == "comment") u.Diamonds += store.Int("rewards", "comment_diamonds");
            else throw new ApiError("unknown type " + type);
            var d = new JsonData();
            d["user_gold"] = u.Gold;
            d["user_diamonds"] = u.Diamonds;
            return d;
        }

        JsonData GameResult(User u, Dictionary<string, string> form)
        {
            int gameType = IntField(form, "game_type");
            if (gameType < 0 || gameType > 3) throw new ApiError("bad field game_type");
            if (!bool.TryParse(Field(form, "is_win"), out bool win)) throw new ApiError("bad field is_win");
            int gold = store.Int("rewards", win ? "win_gold" : "lose_gold");
            int exp = store.Int("rewards", win ? "win_exp" : "lose_exp");
            if (gameType == 2)
            {
                int apples = form.ContainsKey("apple_num") ? IntField(form, "apple_num") : 0;
                int diamondApples = form.ContainsKey("diamonds_apple_num") ? IntField(form, "diamonds_apple_num") : 0;
                gold += apples * store.Int("rewards", "gold_per_apple");
                u.Diamonds += diamondApples * store.Int("rewards", "diamonds_per_diamond_apple");
            }
            u.Gold += gold;
            u.NowExp += exp;
            u.GameTime++;
            if (win) u.WinTime++;
            while (u.NowExp >= u.UpgradeExp)
            {
                u.NowExp -= u.UpgradeExp;
                u.Level++;
                u.UpgradeExp += store.Int("rewards", "upgrade_exp_step");
            }
            var d = new JsonData();
            d["gain_gold"] = gold;
            d["gain_exp"] = exp;
            d["now_exp"] = u.NowExp;
            d["upgrade_exp"] = u.UpgradeExp;
            d["user_level"] = u.Level;
            d["user_gold"] = u.Gold;
            d["user_diamonds"] = u.Diamonds;
            d["win_time"] = u.WinTime;
            d["game_time"] = u.GameTime;
            return d;
        }
    }
}
