using UnityEngine;

namespace Game.GameModule
{
    public class CameraFollow : MonoBehaviour
    {
        public void SetFollow(Transform _follow)
        {
        }

        public void SetFollow(Transform _follow, float _height)
        {
        }

        public void SetFollow(Vector3 _onePos, Vector3 _otherPos)
        {
        }

        public void ChangeTheSize(float _size, float _time)
        {
        }
    }
}
