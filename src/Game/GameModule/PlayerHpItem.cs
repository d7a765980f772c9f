/*
 * Health bar that shows a player's name and remaining health as a fill fraction; SetInfo resets
 * the bar to full.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.GameModule
{
    /// <summary>
    /// 血条：名字和剩余血量比例
    /// </summary>
    public class PlayerHpItem : MonoBehaviour
    {
        public Text name_t;
        public Image hp_i;

        public void SetInfo(GamePlayerInfo _info)
        {
            name_t.text = _info.userName;
            SetHp(1);
        }

        /// <summary>
        /// _value is a 0..1 fraction; for example, 30 of 100 health is 0.3.
        /// </summary>
        public void SetHp(float _value)
        {
            hp_i.fillAmount = _value;
        }
    }
}
