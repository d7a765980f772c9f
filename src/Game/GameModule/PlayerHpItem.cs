using UnityEngine;

namespace Game.GameModule
{
    public class PlayerHpItem : MonoBehaviour
    {
        public void SetInfo(GamePlayerInfo _info)
        {
        }

        public void SetHp(float _value)
        {
        }
    }
}
