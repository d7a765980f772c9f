/*
 * Tracks a player's hit points: SetHp fixes both the maximum and the current value, and Relive
 * refills to that maximum.
 */
using UnityEngine;

namespace Game.Module.Player
{
    /// <summary>
    /// 角色血量
    /// </summary>
    public class PlayerInfo : MonoBehaviour
    {
        public int Hp { get; private set; }

        public int MaxHp { get; private set; }

        public void SetHp(int _hp)
        {
            MaxHp = _hp;
            Hp = _hp;
        }

        //伤害为负就是治疗，血量在 0 和最大值之间
        public void BeHit(int _damage)
        {
            // With MaxHp 100 and Hp 30, BeHit(50) gives 0 and BeHit(-90) gives 100.
            Hp = Mathf.Clamp(Hp - _damage, 0, MaxHp);
        }

        public void Relive()
        {
            Hp = MaxHp;
        }
    }
}
