/*
 * Moves an orthographic camera each frame toward a target point and eases its size toward a target
 * size. Callers either give a transform to track, which LateUpdate reads again every frame, or
 * give two points whose midpoint becomes a fixed target. Both kinds of target are raised by
 * height, and Awake must run first so the camera and the starting targets exist.
 */
using Game.Core.Const;
using UnityEngine;

namespace Game.GameModule
{
    /// <summary>
    /// 摄像机跟随一个物体，或者停在两个位置的中间
    /// </summary>
    public class CameraFollow : MonoBehaviour
    {
        private Transform follow_T;
        private float height = AppConst.CameraHeight;
        private Vector3 targetPos;
        private Camera myCamera;
        private float targetSize;
        private float sizeSpeed;

        void Awake()
        {
            myCamera = GetComponent<Camera>();
            targetPos = transform.position;
            targetSize = myCamera.orthographicSize;
        }

        public void SetFollow(Transform _follow)
        {
            SetFollow(_follow, AppConst.CameraHeight);
        }

        public void SetFollow(Transform _follow, float _height)
        {
            follow_T = _follow;
            height = _height;
        }

        public void SetFollow(Vector3 _onePos, Vector3 _otherPos)
        {
            follow_T = null;
            // Uses the height stored by the last transform call. For example, the midpoint of
            // (0,0) and (4,2) with height 3 gives (2,4).
            targetPos = (_onePos + _otherPos) * 0.5f + Vector3.up * height;
        }

        public void ChangeTheSize(float _size, float _time)
        {
            targetSize = _size;
            // Speed is distance divided by time, so MoveTowards reaches the size in about _time
            // seconds. For example, going from 5 to 8 in 2 s gives 1.5 units per second.
            sizeSpeed = Mathf.Abs(_size - myCamera.orthographicSize) / _time;
        }

        void LateUpdate()
        {
            if (follow_T != null)
            {
                targetPos = follow_T.position + Vector3.up * height;
            }
            // Lerp by speed times deltaTime closes a fraction of the remaining gap each frame, so
            // the camera slows as it nears the target.
            Vector3 pos = Vector3.Lerp(transform.position, targetPos, AppConst.CameraSpeed * Time.deltaTime);
            // Only x and y follow the target; z keeps the camera's current depth.
            transform.position = new Vector3(pos.x, pos.y, transform.position.z);
            myCamera.orthographicSize = Mathf.MoveTowards(myCamera.orthographicSize, targetSize, sizeSpeed * Time.deltaTime);
        }
    }
}
