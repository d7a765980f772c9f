/*
 * Pause dialog that freezes game time while it is open and offers to resume or to return to the
 * hall. Time.timeScale goes to 0 in ShowPanel and back to 1 in OnDisable, so any path that
 * disables the panel, including leaving the scene, restores time.
 */
using Game.Core.PanelAnimation;
using Game.Core.Scene;
using UnityEngine;
using UnityEngine.UI;

namespace Game.GameModule
{
    /// <summary>
    /// 暂停：继续游戏或者回到大厅
    /// </summary>
    public class PausePanel : MonoBehaviour, IPanel
    {
        public GameObject back_g;
        public Button resume_B;
        public Button hall_B;

        void Awake()
        {
            // Resume calls HidePanel with its default, so destroyAfterAnimation is true.
            resume_B.onClick.AddListener(() => HidePanel());
            hall_B.onClick.AddListener(() => AppSceneManager.Instance.EnterScene(SceneType.HallScene, false));
        }

        public void ShowPanel()
        {
            // 面板开着比赛的时间停下；关掉面板或者离开场景时恢复
            Time.timeScale = 0;
            new ZoomAnimation(back_g, gameObject, 0.3f).PlayOpen();
        }

        public void HidePanel(bool destroyAfterAnimation = true)
        {
            new ZoomAnimation(back_g, gameObject, 0.3f).PlayClose(destroyAfterAnimation);
        }

        void OnDisable()
        {
            Time.timeScale = 1;
        }
    }
}
