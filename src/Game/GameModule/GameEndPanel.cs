/*
 * Fills the end-of-game result screen. ShowPanel resolves every widget by child path, picks the
 * win or lose layout from the current game module's isWin, and calls SetValue, which first copies
 * the server result into GameDataManager and then writes level, gold, win count, win rate and
 * experience into the visible layout. Both Main buttons return to the hall scene.
 */
using UnityEngine;

using UnityEngine.UI;

using Game.Core.GameData;

using Game.Core.Scene;

namespace Game.GameModule
{
    public class GameEndPanel : MonoBehaviour, IPanel
    {
        /// <summary>
        /// These public fields are all reassigned in ShowPanel, so Inspector values are replaced.
        /// </summary>
        public GameObject winBack_g;

        public GameObject loseBack_g;

        public Text winLevel_t;

        public Text winGold_t;

        public Text win_winNum_t;

        public Text win_winValue_t;

        public Image win_experience_i;

        public Text win_experience_t;

        public Button win_mainBtn;

        public Text loseLevel_t;

        public Image lose_experience_i;

        public Text loseGold_t;

        public Text lose_winValue_t;

        public Text lose_experience_t;

        public Button lose_mainBtn;

        /// <summary>
        /// Set in ShowPanel before SetValue reads it to choose which layout to fill.
        /// </summary>
        private bool iswin;

        // Use this for initialization
        void Start()
        {

        }

	    /// <summary>
	    /// Leaves for the hall scene; bound to both layouts' Main buttons in ShowPanel.
	    /// </summary>
	    private void ToMainScene()
	    {
            MonoSingleton<AppSceneManager>.Instance.EnterScene(SceneType.HallScene, false);
	    }

        public void HidePanel(bool destroyAfterAnimation = true)
        {
        }

        /// <summary>
        /// Each call adds one more ToMainScene listener to both Main buttons.
        /// </summary>
        public void ShowPanel()
        {
            winBack_g = transform.Find("winBack").gameObject;
            loseBack_g = transform.Find("loseBack").gameObject;
            winLevel_t = transform.Find("winBack/levelBack/Text").GetComponent<Text>();
            winGold_t = transform.Find("winBack/goldBack/gold_t").GetComponent<Text>();
            win_winNum_t = transform.Find("winBack/winnum/Text").GetComponent<Text>();
            win_winValue_t = transform.Find("winBack/winvalue/winValue").GetComponent<Text>();
            win_experience_i = transform.Find("winBack/experienceBack/experience").GetComponent<Image>();
            win_experience_t = transform.Find("winBack/experienceBack/Text").GetComponent<Text>();
            win_mainBtn = transform.Find("winBack/Main").GetComponent<Button>();
            win_mainBtn.onClick.AddListener(ToMainScene);

            loseLevel_t = transform.Find("loseBack/levelBack/Text").GetComponent<Text>();
            loseGold_t = transform.Find("loseBack/goldBack/gold_t").GetComponent<Text>();
            lose_winValue_t = transform.Find("loseBack/winvalue/winValue").GetComponent<Text>();
            lose_experience_i = transform.Find("loseBack/experienceBack/experience").GetComponent<Image>();
            lose_experience_t = transform.Find("loseBack/experienceBack/Text").GetComponent<Text>();
            lose_mainBtn = transform.Find("loseBack/Main").GetComponent<Button>();
            lose_mainBtn.onClick.AddListener(ToMainScene);
            iswin = GameModuleDataManager.Instance.CurrentGameModule().isWin;
            // Exactly one of the two layouts is active.
            winBack_g.SetActive(iswin);
            loseBack_g.SetActive(!iswin);
            SetValue();
        }

        private void SetValue()
        {
            // The shared player data is updated from the result whichever layout is shown.
            GameResultObj gResult = GameModuleDataManager.Instance.CurrentGameModule().myResult;
            GameDataManager.Instance.NowExp = gResult.now_exp;
            GameDataManager.Instance.UpgradeExp = gResult.upgrade_exp;
            GameDataManager.Instance.UserLevel = gResult.user_level;
            GameDataManager.Instance.Gold = gResult.user_gold;
            GameDataManager.Instance.Diamond = gResult.user_diamonds;
            GameDataManager.Instance.WinTime = gResult.win_time;
            GameDataManager.Instance.GameTime = gResult.game_time;
            // Win count and win rate are only shown in the PvP game scene; elsewhere their parent
            // rows are hidden.
            bool isPvpGame = MonoSingleton<AppSceneManager>.Instance.CurrentSceneType==SceneType.PVPGameScene;

            if (iswin)
            {
                winLevel_t.text = string.Format("等级.{0}", gResult.user_level);
                // Both layouts show gain_gold and gain_exp with a leading plus sign.
                winGold_t.text = string.Format("+{0}", gResult.gain_gold);
                if (isPvpGame)
                {
                    win_winNum_t.text = string.Format("胜场：{0}", gResult.win_time);
                    // Truncates toward zero: with win_time 7 and game_time 20, 100 * 7 = 700,
                    // divided by 20f gives 35, shown as "胜率：35%"; 2 wins of 3 games gives 66.66
                    // and shows 66%.
                    win_winValue_t.text = string.Format("胜率：{0}%", (int)(100 * gResult.win_time*1f/ gResult.game_time));
                }
                else
                {
                    win_winNum_t.transform.parent.gameObject.SetActive(false);
                    win_winValue_t.transform.parent.gameObject.SetActive(false);
                }
                win_experience_t.text = string.Format("经验+{0}", gResult.gain_exp);
                // The experience bar fill is the fraction toward the next level, e.g. now_exp 150
                // of upgrade_exp 600 fills a quarter of the bar.
                win_experience_i.fillAmount = gResult.now_exp * 1.0f / gResult.upgrade_exp;
            }
            else
            {
                // The lose layout labels the level "LV." where the win layout uses "等级.", and it
                // has no win-count row.
                loseLevel_t.text = string.Format("LV.{0}", gResult.user_level);
                loseGold_t.text = string.Format("+{0}", gResult.gain_gold);
                if (isPvpGame)
                {
                    lose_winValue_t.text = string.Format("胜率：{0}%", (int)(100 * gResult.win_time * 1f / gResult.game_time));
                }
                else
                {
                    lose_winValue_t.transform.parent.gameObject.SetActive(false);
                }
                lose_experience_t.text = string.Format("经验+{0}", gResult.gain_exp);
                lose_experience_i.fillAmount = gResult.now_exp * 1.0f / gResult.upgrade_exp;
            }
        }
    }
}
