/*
 * Reward-mode HUD with counters for rounds left, apples and diamond apples, plus a tip that
 * ShowOneDiamondApple shows for 1.5 seconds.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.GameModule
{
    /// <summary>
    /// 金币模式界面：剩余次数、苹果数、钻石苹果数，钻石苹果回合的提示
    /// </summary>
    public class RewardGamePanel : GameHpPanel
    {
        public Text leftNum_t;
        public Text appleNum_t;
        public Text diamondAppleNum_t;
        public GameObject diamondTip_g;

        public void SetLeftNum(int _num)
        {
            leftNum_t.text = _num.ToString();
        }

        public void SetAppleNum(int _num)
        {
            appleNum_t.text = _num.ToString();
        }

        public void SetDiamondAppleNum(int _num)
        {
            diamondAppleNum_t.text = _num.ToString();
        }

        public void ShowOneDiamondApple()
        {
            diamondTip_g.SetActive(true);
            // Invoke looks the method up by its name string, so renaming HideDiamondTip stops the
            // tip from hiding. The delay follows scaled game time.
            Invoke("HideDiamondTip", 1.5f);
        }

        void HideDiamondTip()
        {
            diamondTip_g.SetActive(false);
        }
    }
}
