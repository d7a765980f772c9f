/*
 * Revive dialog offering three choices: watch an ad, pay gold, or give up. Each button closes the
 * panel and then calls the battle module captured in Awake. ShowPanel marks the revive as used and
 * enables each option only when an ad is ready or the gold is enough.
 */
using Game.Core.Const;
using Game.Core.GameData;
using Game.Core.PanelAnimation;
using UnityEngine;
using UnityEngine.UI;
using welvabex;

namespace Game.GameModule
{
    /// <summary>
    /// 复活：看广告或者花金币再来一次，放弃就结算
    /// </summary>
    public class RelivePanel : MonoBehaviour, IPanel
    {
        public GameObject back_g;
        public Button video_B;
        public Button gold_B;
        public Button giveUp_B;

        void Awake()
        {
            // The module is captured once in Awake, so the panel drives the module of the scene it
            // was created in.
            GameModuleBase module = GameModuleDataManager.Instance.CurrentGameModule();
            video_B.onClick.AddListener(() => { HidePanel(); module.ShowVideo(); });
            gold_B.onClick.AddListener(() => { HidePanel(); module.Relive(); });
            // Giving up calls GameOver with 0.
            giveUp_B.onClick.AddListener(() => { HidePanel(); module.GameOver(0); });
        }

        public void ShowPanel()
        {
            // 每局只给一次复活机会，放弃或者广告没看完再结束就直接结算
            GameModuleDataManager.Instance.CurrentGameModule().isRelive = true;
            video_B.interactable = LyAds.isAdReady(AppConst.Ad_relive);
            // Gold exactly equal to ReliveGold is enough.
            gold_B.interactable = GameDataManager.Instance.Gold >= AppConst.ReliveGold;
            new ZoomAnimation(back_g, gameObject, 0.3f).PlayOpen();
        }

        public void HidePanel(bool destroyAfterAnimation = true)
        {
            new ZoomAnimation(back_g, gameObject, 0.3f).PlayClose(destroyAfterAnimation);
        }
    }
}
