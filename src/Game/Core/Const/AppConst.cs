/*
 * Holds the game's fixed settings: the server base address, relative API paths appended to it, ad
 * and statistics event keys, a storage key, quick-chat phrases and gameplay tuning numbers. All of
 * it is constant except the server address and ArrowXMax. The server address is read from the
 * environment once, when the class is first used. Game modes overwrite ArrowXMax when a match
 * starts.
 */
using System;

namespace Game.Core.Const
{
    /// <summary>
    /// 全局常量
    /// </summary>
    public static class AppConst
    {
        #region 服务器
        //服务器地址，环境变量 GAME_SERVER_URL 可以改
        public static readonly string OfficalServerIP = Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://127.0.0.1:8800/";
        /// <summary>
        /// These paths are joined straight onto OfficalServerIP, so a base address set through the
        /// environment must end with a slash, as the default does.
        /// </summary>
        public const string Url_login = "api/login";
        public const string Url_getUserInfo = "api/userInfo";
        public const string Url_getPersonas = "api/personas";
        public const string Url_getWeapons = "api/weapons";
        public const string Url_getSkills = "api/skills";
        public const string Url_getTaskInfo = "api/tasks";
        public const string Url_changeUserPersona = "api/changePersona";
        public const string LookAds = "api/lookAds";
        //发送比赛结果
        public const string Url_sendTaskInfo = "api/gameResult";
        #endregion

        #region 广告和统计
        public const string Ad_banner = "ad_banner";
        public const string Ad_win = "ad_win";
        public const string Ad_fail = "ad_fail";
        public const string Ad_relive = "ad_relive";
        public const string Ad_homeDiamond = "ad_homeDiamond";
        public const string Um_banner = "um_banner";
        public const string Um_win = "um_win";
        public const string Um_fail = "um_fail";
        public const string Um_relive = "um_relive";
        public const string Um_homeDiamond = "um_homeDiamond";
        public const string Um_cpht = "um_cpht";
        public const string Um_PVE = "um_pve";
        public const string Um_PVP = "um_pvp";
        public const string Um_Reward = "um_reward";
        #endregion

        public const string Key_noob = "Key_noob";

        public static readonly string[] chatWords = new string[] { "你好！", "厉害了！", "手下留情！", "再来一局！", "哈哈哈！" };

        #region 游戏数值
        //身体部位：头
        public const int HeadCode = 1;
        public const float HeadHarm = 10;
        public const float MaxExplodeForce = 5;
        public const float MaxCameraSize = 12;
        public const float playerScale = 1;
        public const float StartPosition_Min = 12;
        public const float StartPosition_Max = 20;
        public const float StartPositionReward = 10;
        public const float DisPlace_Min = 8;
        public const float DisPlace_Max = 25;
        public const float DisPlaceMinDistance = 3;
        //武器飞出场景的横坐标，每种玩法开场时设成自己的
        public static float ArrowXMax = ArrowXMaxBattle;
        /// <summary>
        /// ArrowXMax starts at this value, and BattleGameModule.LoadBattle sets it back to this
        /// value; ArrowXMaxReward is the other value it can take.
        /// </summary>
        public const float ArrowXMaxBattle = 60;
        public const float ArrowXMaxReward = 50;
        public const int DiamondAppleRoundNum = 5;
        public const int ReliveGold = 200;
        public const float StandTime = 1.5f;
        public const float StandToPrepare = 1f;
        //对战：武器满力度速度、拉满的像素、各部位伤害(头 身体 脚)、分裂角度、地面层、电脑误差和等待、回合秒数、镜头
        public const float ArrowSpeed = 28;
        public const float MaxDragDistance = 300;
        /// <summary>
        /// Four entries: a leading 0, then one value per body part in the order the comment above
        /// lists.
        /// </summary>
        public static readonly int[] BodyHarms = { 0, 40, 25, 15 };
        public const float SplitAngle = 8;
        public const int GroundLayer = 11;
        public const float BodyHeight = 1.5f;
        public const float ComputerError = 4;
        public const float ComputerWait = 1.5f;
        public const int RoundTime = 15;
        public const float CameraHeight = 3;
        public const float CameraSpeed = 5;
        #endregion
    }

    public static class ErrorConst
    {
        /// <summary>
        /// Matches the code field of JsonParent; GetGameResult in BattleGameModule compares that
        /// field against the literal 0.
        /// </summary>
        public const int Success = 0;
    }
}
