using UnityEngine;

namespace Game.Module.Player
{
    public class PlayerArrow : MonoBehaviour
    {
        public int myRound;

        public void UseTail(bool _use)
        {
        }

        public void StartFly(int _weaponId, Vector3 _direction, float _force, bool _isLeft, bool _isFury)
        {
        }

        public void StartFly(int _weaponId, Vector3 _direction, bool _isFury)
        {
        }
    }
}
