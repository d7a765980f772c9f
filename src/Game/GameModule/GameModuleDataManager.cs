using System.Collections.Generic;
using Game.Core.Scene;
using Msg;

namespace Game.GameModule
{
    public enum GameState
    {
        Game_Normal = 0,
        Game_Start = 1,
        Game_LastGame = 2,
        Game_End = 3
    }

    /// <summary>
    /// 一局里的玩家信息
    /// </summary>
    public class GamePlayerInfo
    {
        public long userId;
        public string userName;
        public int userPersonId;
        public int useWeaponId;
    }

    /// <summary>
    /// 比赛数据：两个玩家，当前场景的比赛模块
    /// </summary>
    public class GameModuleDataManager : Singleton<GameModuleDataManager>
    {
        public List<GamePlayerInfo> allPersons = new List<GamePlayerInfo>();

        public GameModuleBase CurrentGameModule()
        {
            switch (AppSceneManager.Instance.CurrentSceneType)
            {
                case SceneType.GuideScene:
                    return GuideGameModule.Instance;
                case SceneType.PVPGameScene:
                    return PVPGameModule.Instance;
                case SceneType.RewardGameScene:
                    return RewardGameModule.Instance;
                default:
                    return PVEGameModule.Instance;
            }
        }

        public void SetPersonData(bool isComputer, StartMatchingRes res)
        {
        }
    }
}
