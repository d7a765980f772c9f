/*
 * Boots the game from an object that persists across scenes. Start shows loading and logs in. The
 * login callback connects the socket, registers the hall and PvP proxies, and asks for the hall
 * scene. Update then pumps queued socket messages every frame.
 */
using Game.Core.Net;
using Game.Core.Scene;
using Game.GameModule;
using Game.Module.Hall;
using Game.Module.Loading;
using Game.Module.Login;
using UnityEngine;

namespace Game.Core
{
    /// <summary>
    /// 游戏入口：显示加载，登录，连接长连接，进入大厅
    /// </summary>
    public class GameMain : MonoBehaviour
    {
        void Awake()
        {
            // Surviving scene loads keeps Update dispatching socket messages in every scene.
            DontDestroyOnLoad(gameObject);
        }

        void Start()
        {
            Singleton<LoadingModule>.Instance.Init();
            Singleton<LoginModule>.Instance.Login(LoginSuccess);
        }

        void LoginSuccess()
        {
            Singleton<GameSocket>.Instance.Connect(Singleton<LoginModule>.Instance.ServerIPFromHttp, Singleton<LoginModule>.Instance.ServerPort);
            Singleton<HallProxy>.Instance.ProxyAddListener();
            Singleton<PvPGameProxy>.Instance.ProxyAddListener();
            AppSceneManager.Instance.EnterScene(SceneType.HallScene, false);
        }

        void Update()
        {
            Singleton<GameSocket>.Instance.DispatchMessages();
        }
    }
}
