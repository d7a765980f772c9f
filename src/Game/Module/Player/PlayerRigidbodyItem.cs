using UnityEngine;

namespace Game.Module.Player
{
    public class PlayerRigidbodyItem : MonoBehaviour
    {
        public void SetMyState(AnimationType _type)
        {
        }

        public void ResetMyPos()
        {
        }

        public void InTrap()
        {
        }
    }
}
