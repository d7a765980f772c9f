using UnityEngine;

namespace Game.Module.Player
{
    public class PlayerInfo : MonoBehaviour
    {
        public int Hp { get; private set; }

        public int MaxHp { get; private set; }

        public void SetHp(int _hp)
        {
        }

        public void BeHit(int _damage)
        {
        }

        public void Relive()
        {
        }
    }
}
