using System.Collections.Generic;
using Game.Core.GameData;
using Game.Core.Scene;
using Msg;
using UnityEngine;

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

        //单机比赛里电脑的 userId，服务器的用户从 10001 开始
        public const long ComputerUserId = 1;

        /// <summary>
        /// 单机比赛（人机、新手引导、金币模式）：自己用当前人物，电脑随机一个人物
        /// </summary>
        public void SetLocalPersons()
        {
            allPersons.Clear();
            GameDataManager data = GameDataManager.Instance;
            allPersons.Add(new GamePlayerInfo { userId = data.UserId, userName = data.UserName, userPersonId = data.PersonaId, useWeaponId = data.CurPerson().main_weapon_id });
            int other = Random.Range(1, data.personasDic.Count + 1);
            allPersons.Add(new GamePlayerInfo { userId = ComputerUserId, userName = "电脑", userPersonId = other, useWeaponId = data.personasDic[other].main_weapon_id });
        }

        public void SetPersonData(bool isComputer, StartMatchingRes res)
        {
        }
    }
}
