/*
 * Tutorial overlay that adds a tip line and a next button to the battle HUD. The guide module
 * calls ShowOneStep with a level and a step number, and the next button calls back into the module
 * to advance. After the fourth level it returns to the hall instead.
 */
using Game.Core.Scene;
using UnityEngine;
using UnityEngine.UI;

namespace Game.GameModule
{
    /// <summary>
    /// 新手引导界面：对战界面加上一条提示和它的下一步按钮
    /// </summary>
    public class GuidePanel : GameHpPanel
    {
        public GameObject tip_g;
        public Text tip_t;
        public Button next_btn;

        //每关四步，一步一句
        private static readonly string[] words =
        {
            "欢迎来到新手教学！", "按住屏幕向后拉，瞄准对手", "松开手指，射出武器", "现在射中对手吧",
            "有风了：顺风射得远，逆风射得近", "风越大，武器偏得越多", "看好风向再调整角度", "顶着风射一箭",
            "现在可以使用技能了", "点技能按钮闪现到别处", "闪现可以躲开对手的攻击", "闪现之后射一箭",
            "点武器按钮换一把武器", "换好了！", "不同武器的伤害和效果不同", "用新武器射最后一箭"
        };

        void Awake()
        {
            // The button is bound to the guide module singleton once, when the panel wakes.
            next_btn.onClick.AddListener(GuideGameModule.Instance.ToNextStep);
        }

        public void ShowOneStep(int _mu, int _num)
        {
            // 第四关最后一步之后引导结束，回到大厅
            if (_mu > 4)
            {
                AppSceneManager.Instance.EnterScene(SceneType.HallScene, false);
                return;
            }
            tip_g.SetActive(true);
            // Both numbers are 1-based, with steps 1..4, so the index is (level-1)*4 + step-1. For
            // example, level 2 step 3 gives 6, the seventh entry.
            tip_t.text = words[(_mu - 1) * 4 + _num - 1];
            // 每关第四步要射一箭才往下走，没有按钮
            next_btn.gameObject.SetActive(GuideGameModule.Instance.guide_num < 4);
        }

        public void HideTips()
        {
            tip_g.SetActive(false);
        }
    }
}
