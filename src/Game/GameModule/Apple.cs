using UnityEngine;

namespace Game.GameModule
{
    public enum AppleType
    {
        Apple_Normal,
        Apple_Diamond
    }

    public class Apple : MonoBehaviour
    {
        public void SetType(AppleType _type)
        {
        }

        public void UseGravity()
        {
        }
    }
}
