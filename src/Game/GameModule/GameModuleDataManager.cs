/*
 * Holds the player list for one match and picks which battle module belongs to the current scene.
 * For local matches it builds a two-entry list with the user and a computer opponent. For matched
 * games it orders the server's players so the user comes first, records who sits on the left, sets
 * the game type and loads the scene. Battle modules read allPersons and leftUserId after the scene
 * loads.
 */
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
        /// <summary>
        /// In both setup paths the local user is at index 0 and the opponent at index 1.
        /// </summary>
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
                // Any other scene type, including the PVE scene itself, falls back to the PVE
                // module.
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
            // Integer Random.Range excludes its upper bound, so this picks 1..Count and relies on
            // persona ids running from 1 to Count. The computer may get the same persona as the
            // user.
            int other = Random.Range(1, data.personasDic.Count + 1);
            allPersons.Add(new GamePlayerInfo { userId = ComputerUserId, userName = "电脑", userPersonId = other, useWeaponId = data.personasDic[other].main_weapon_id });
        }

        //坐左边的玩家：服务器的 Players 顺序两边一样，Players[0] 坐左边
        public long leftUserId;

        /// <summary>
        /// 匹配结果：自己放在 0 号位，对手 1 号位；匹配到电脑就在本地打（假 PVP）
        /// </summary>
        public void SetPersonData(bool isComputer, StartMatchingRes res)
        {
            allPersons.Clear();
            leftUserId = res.Players[0].UserId;
            foreach (MatchPlayer p in res.Players)
            {
                // The user is inserted at 0 and everyone else is appended, so the user comes first
                // whatever the server order. For example, Players [B, A] with A as the user gives
                // [A, B].
                allPersons.Insert(p.UserId == GameDataManager.Instance.UserId ? 0 : allPersons.Count, new GamePlayerInfo { userId = p.UserId, userName = p.UserName, userPersonId = p.PersonaId, useWeaponId = p.WeaponId });
            }
            // A computer match loads the PVE scene with the PVE-like-PVP type, which makes
            // PVEGameModule run it with a round timer.
            GameDataManager.Instance.SetGameType(isComputer ? GameType.Game_PVE_like_PVP : GameType.Game_PVP);
            AppSceneManager.Instance.EnterScene(isComputer ? SceneType.PVEGameScene : SceneType.PVPGameScene, false);
        }
    }
}
