/*
 * Holds the signed-in player's profile numbers, the current game mode, and lookup tables of
 * personas, weapons, skills and tasks keyed by id. JsonParent is the outer shape of server
 * replies. Its data part is written back to JSON and mapped to a specific type such as
 * GameResultObj, as BattleGameModule.GetGameResult does.
 */
using System.Collections.Generic;
using Game.Core.Config.TableData;
using LitJson;

namespace Game.Core.GameData
{
    public enum GameType
    {
        Game_PVE = 0,
        Game_PVP,
        Game_PVE_like_PVP,
        Game_Reward
    }

    /// <summary>
    /// 服务器返回的外层
    /// </summary>
    public class JsonParent
    {
        public int code;
        public string msg;
        public JsonData data;
    }

    /// <summary>
    /// 比赛结算结果
    /// </summary>
    public class GameResultObj
    {
        public int gain_gold;
        public int gain_exp;
        public int now_exp;
        public int upgrade_exp;
        public int user_level;
        public int user_gold;
        public int user_diamonds;
        public int win_time;
        public int game_time;
    }

    /// <summary>
    /// 玩家数据和配置表
    /// </summary>
    public class GameDataManager : Singleton<GameDataManager>
    {
        public long UserId;
        public bool IsNewUser;
        public string UserName;
        public string UserImage;
        public int Gold;
        public int Diamond;
        public int UserLevel;
        public int NowExp;
        public int UpgradeExp;
        public int WinTime;
        public int GameTime;
        public int PersonaId;
        //金币模式前的人物
        public int RewardPersonaId;
        public int SkillId;
        public bool canSignIn;

        /// <summary>
        /// AppSceneManager reads this when entering the PVE scene to decide whether to fill in
        /// local players.
        /// </summary>
        public GameType curGameType;

        public Dictionary<int, PersonaInfo> personasDic = new Dictionary<int, PersonaInfo>();
        public Dictionary<int, WeaponInfo> weaponsDic = new Dictionary<int, WeaponInfo>();
        public Dictionary<int, SkillInfo> skillDic = new Dictionary<int, SkillInfo>();
        public Dictionary<int, TaskInfo> allTaskInfoDic = new Dictionary<int, TaskInfo>();

        public void SetGameType(GameType type)
        {
            curGameType = type;
        }

        public PersonaInfo CurPerson()
        {
            // Throws KeyNotFoundException if PersonaId has no entry, so the persona table must be
            // loaded first.
            return personasDic[PersonaId];
        }
    }
}
