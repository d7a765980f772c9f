using UnityEngine;

namespace Game.Module.Player
{
    public class PlayerRotate : MonoBehaviour
    {
        public void SetRight(bool _isLeft)
        {
        }

        public void SetMyRound(bool _isMyRound)
        {
        }

        public void AutoRotate(Vector3 _direction)
        {
        }
    }
}
