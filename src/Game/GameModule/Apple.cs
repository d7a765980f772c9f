/*
 * Marks the apple as a trigger target: UseGravity makes it fall, and a flying weapon entering it
 * reports a hit to RewardGameModule and removes the apple, whatever its type.
 */
using Game.Module.Player;
using UnityEngine;

namespace Game.GameModule
{
    public enum AppleType
    {
        Apple_Normal,
        Apple_Diamond
    }

    /// <summary>
    /// 目标头上的苹果：武器碰到算打中，没打中时落下
    /// </summary>
    public class Apple : MonoBehaviour
    {
        public AppleType myType;

        public void SetType(AppleType _type)
        {
            myType = _type;
        }

        public void UseGravity()
        {
            GetComponent<Rigidbody2D>().gravityScale = 1;
        }

        private void OnTriggerEnter2D(Collider2D _other)
        {
            // 只算飞行中的武器：同一步里先插到头上停下的不算
            if (_other.GetComponent<PlayerArrow>() != null && _other.attachedRigidbody.simulated)
            {
                RewardGameModule.Instance.AttackApple();
                Destroy(gameObject);
            }
        }
    }
}
