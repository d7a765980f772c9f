/*
 * Defers scene changes. EnterScene only records the target. LateUpdate later posts SceneExit while
 * the old scene is still alive, loads the scene named after the enum value, re-initialises the
 * status module and starts the module for that scene. Between those two calls SceneChanging is
 * true, which makes GameSocket hold back queued messages.
 */
using Game.Core.Event;
using Game.Core.GameData;
using Game.GameModule;
using Game.Module.DeviceState;
using Game.Module.Hall;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game.Core.Scene
{
    public enum SceneType
    {
        None,
        HallScene,
        GuideScene,
        PVEGameScene,
        PVPGameScene,
        RewardGameScene
    }

    /// <summary>
    /// 场景切换：通知退出，加载场景，启动状态栏和场景的模块
    /// </summary>
    public class AppSceneManager : MonoSingleton<AppSceneManager>
    {
        public SceneType CurrentSceneType { get; private set; }

        private SceneType nextScene = SceneType.None;

        //场景还没切换完：收到的消息等新场景加载好再处理
        public bool SceneChanging
        {
            get { return nextScene != SceneType.None; }
        }

        /// <summary>
        /// 和 Unity 的 LoadScene 一样，场景在这一帧结束时才切换，这一帧里旧场景还在
        /// </summary>
        public void EnterScene(SceneType type, bool isAsync)
        {
            // Calling again before LateUpdate replaces the target, so only the last request in a
            // frame is loaded.
            nextScene = type;
        }

        void LateUpdate()
        {
            if (nextScene == SceneType.None)
            {
                return;
            }
            SceneType type = nextScene;
            // Cleared before the load, so SceneChanging is false again from the next frame and
            // messages resume once the new scene is in place.
            nextScene = SceneType.None;
            EventBus.Instance.Post(EventID.SceneExit);
            // Scene names in the build must equal the SceneType names.
            SceneManager.LoadScene(type.ToString());
            CurrentSceneType = type;
            // Runs on every scene change, before the module for that scene.
            DeviceStateModule.Instance.Init();
            switch (type)
            {
                case SceneType.HallScene:
                    HallModule.Instance.Init();
                    break;
                case SceneType.GuideScene:
                    GameModuleDataManager.Instance.SetLocalPersons();
                    GuideGameModule.Instance.ShowScene();
                    break;
                case SceneType.PVEGameScene:
                    // 匹配到电脑的比赛已经由匹配结果填好了玩家
                    if (GameDataManager.Instance.curGameType == GameType.Game_PVE)
                    {
                        GameModuleDataManager.Instance.SetLocalPersons();
                    }
                    PVEGameModule.Instance.ShowScene();
                    break;
                case SceneType.PVPGameScene:
                    PVPGameModule.Instance.ShowScene();
                    break;
                case SceneType.RewardGameScene:
                    GameModuleDataManager.Instance.SetLocalPersons();
                    RewardGameModule.Instance.ShowScene();
                    break;
            }
        }
    }
}
