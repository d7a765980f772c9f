/*
 * One body part of a player. Awake records its rest local pose and finds the controller on the
 * hierarchy root. SetMyState makes the part dynamic for Animation_None, and otherwise kinematic
 * and snapped back to that pose. InTrap forwards to the controller.
 */
using UnityEngine;

namespace Game.Module.Player
{
    /// <summary>
    /// 身体的一个部位：布娃娃时受重力，其余时候是运动学刚体，回到动画的位置
    /// </summary>
    public class PlayerRigidbodyItem : MonoBehaviour
    {
        //身体部位 1 头 2 身体 3 脚
        public int bodyPart;
        public PlayerRigController myController;
        private Rigidbody2D myRig;
        private Vector3 myLocalPos;
        private Quaternion myLocalRot;

        void Awake()
        {
            myRig = GetComponent<Rigidbody2D>();
            myLocalPos = transform.localPosition;
            myLocalRot = transform.localRotation;
            Transform t = transform;
            while (t.parent != null)
            {
                t = t.parent;
            }
            // Only the topmost ancestor is searched, so the PlayerRigController must sit on the
            // root of the player.
            myController = t.GetComponent<PlayerRigController>();
        }

        public void SetMyState(AnimationType _type)
        {
            if (_type == AnimationType.Animation_None)
            {
                myRig.isKinematic = false;
            }
            else
            {
                myRig.isKinematic = true;
                ResetMyPos();
            }
        }

        public void ResetMyPos()
        {
            // A kinematic Rigidbody2D still moves by its velocity, so that velocity is cleared
            // along with the pose.
            myRig.velocity = Vector2.zero;
            transform.localPosition = myLocalPos;
            transform.localRotation = myLocalRot;
        }

        public void InTrap()
        {
            myController.InTrap();
        }
    }
}
