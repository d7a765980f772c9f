/*
 * Turns a drag into aim during the local player's round. A press starts the drag, and each frame
 * with movement derives force from the drag length and angle from its reverse. That angle turns
 * the arm and goes to the PvP proxy or the game module. A release after any movement ends input
 * for the round and fires. SetMyRound gates input and drops any drag in progress.
 */
using Game.Core.Const;
using Game.Core.Scene;
using Game.GameModule;
using UnityEngine;

namespace Game.Module.Player
{
    /// <summary>
    /// 瞄准：自己的回合按住往后拉，拉的反方向是角度，拉的长度是力度，松开发射
    /// </summary>
    public class PlayerRotate : MonoBehaviour
    {
        private bool isLeft;
        private bool isMyRound;
        private bool isDrag;
        private Vector3 startPos;
        private Vector3 lastPos;
        private Vector3 direction;
        private float force;
        private Transform arm_T;

        void Awake()
        {
            arm_T = transform.Find("body bone/R Upper arm bone");
        }

        public void SetRight(bool _isLeft)
        {
            isLeft = _isLeft;
        }

        public void SetMyRound(bool _isMyRound)
        {
            isMyRound = _isMyRound;
            isDrag = false;
        }

        void Update()
        {
            if (!isMyRound)
            {
                return;
            }
            if (Input.GetMouseButtonDown(0))
            {
                isDrag = true;
                startPos = lastPos = Input.mousePosition;
            }
            if (!isDrag)
            {
                return;
            }
            // Values are only recomputed on movement, so a release fires with the last computed
            // direction and force.
            if (Input.mousePosition != lastPos)
            {
                lastPos = Input.mousePosition;
                Vector3 drag = startPos - lastPos;
                // Drag length over MaxDragDistance, capped at 1: a drag of twice the maximum still
                // gives 1.
                force = Mathf.Clamp01(drag.magnitude / AppConst.MaxDragDistance);
                // With isLeft, a drag of (100, 100) gives 45 degrees. A drag of (-100, 0), toward
                // the opponent, gives atan2 180, which the clamp turns into 90, straight up. A
                // right-facing player has x mirrored.
                float angle = Mathf.Clamp(Mathf.Atan2(drag.y, isLeft ? drag.x : -drag.x) * Mathf.Rad2Deg, -90, 90);
                direction = SetAngle(angle);
                if (AppSceneManager.Instance.CurrentSceneType == SceneType.PVPGameScene)
                {
                    Singleton<PvPGameProxy>.Instance.SendChangeAngle(direction, force);
                }
                else
                {
                    GameModuleDataManager.Instance.CurrentGameModule().SetAngleAndForce(angle, force);
                }
            }
            if (!Input.GetMouseButtonUp(0))
            {
                return;
            }
            isDrag = false;
            // 没拉动就松开不算
            if (lastPos != startPos)
            {
                // Further drags are ignored until SetMyRound. Offline, the module applies wind
                // through AfterWind before Archery, while PvP sends the raw direction.
                isMyRound = false;
                GameModuleBase module = GameModuleDataManager.Instance.CurrentGameModule();
                module.HideAngle();
                if (AppSceneManager.Instance.CurrentSceneType == SceneType.PVPGameScene)
                {
                    Singleton<PvPGameProxy>.Instance.SendThrowWeapon(direction, force);
                }
                else
                {
                    GetComponent<PlayerRigController>().Archery(module.AfterWind(direction), force);
                }
            }
        }

        /// <summary>
        /// 电脑射击时手臂转到发射方向
        /// </summary>
        public void AutoRotate(Vector3 _direction)
        {
            // Using |x| measures from the horizontal on either side, so (-3, 4) gives about 53
            // degrees. Only the arm turns here.
            SetAngle(Mathf.Atan2(_direction.y, Mathf.Abs(_direction.x)) * Mathf.Rad2Deg);
        }

        //手臂转到角度，返回朝向对手的单位方向
        private Vector3 SetAngle(float _angle)
        {
            arm_T.localRotation = Quaternion.Euler(0, 0, _angle);
            float rad = _angle * Mathf.Deg2Rad;
            // The angle is shared by both sides and only x flips: at 30 degrees a left player gets
            // (0.87, 0.5) and a right one (-0.87, 0.5).
            return new Vector3((isLeft ? 1 : -1) * Mathf.Cos(rad), Mathf.Sin(rad), 0);
        }
    }
}
