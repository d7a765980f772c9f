/*
 * Result screen for reward mode, filled from RewardGameModule's apple counts and the server result
 * that module holds. Its one button restores the persona saved in RewardPersonaId and returns to
 * the hall. HidePanel has an empty body, so calling it leaves the panel as it is.
 */
using Game.Core.GameData;
using Game.Core.PanelAnimation;
using Game.Core.Scene;
using UnityEngine;
using UnityEngine.UI;

namespace Game.GameModule
{
    /// <summary>
    /// 金币模式结算：打到的苹果和服务器返回的金币钻石，回大厅时换回自己的人物
    /// </summary>
    public class RewardEndPanel : MonoBehaviour, IPanel
    {
        public GameObject back_g;
        public Text apple_t;
        public Text diamondApple_t;
        public Text gold_t;
        public Text diamond_t;
        public Button main_B;

        void Awake()
        {
            main_B.onClick.AddListener(() =>
            {
                // The persona is restored before EnterScene is called.
                GameDataManager.Instance.PersonaId = GameDataManager.Instance.RewardPersonaId;
                AppSceneManager.Instance.EnterScene(SceneType.HallScene, false);
            });
        }

        public void ShowPanel()
        {
            RewardGameModule module = RewardGameModule.Instance;
            apple_t.text = module.appleNum.ToString();
            diamondApple_t.text = module.diamondAppleNum.ToString();
            // Shows gold gained over the new total, for example "+50 / 1200".
            gold_t.text = string.Format("+{0} / {1}", module.myResult.gain_gold, module.myResult.user_gold);
            diamond_t.text = module.myResult.user_diamonds.ToString();
            new ZoomAnimation(back_g, gameObject, 0.3f).PlayOpen();
        }

        public void HidePanel(bool destroyAfterAnimation = true)
        {
        }
    }
}
