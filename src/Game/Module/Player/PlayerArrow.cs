/*
 * Moves one thrown weapon from launch to impact. StartFly sets the velocity. Update aims the
 * weapon along it and handles leaving the field, laser range and a split tap. OnTriggerEnter2D
 * settles hits on the opponent's body or the ground. attack_type 1 sticks or lands, 2 explodes,
 * and other values fire a laser through Burst. Split copies point mainArrow at the original, and
 * IsLast picks which impact hands the turn on.
 */
using Game.Core.Config.TableData;
using Game.Core.Const;
using Game.Core.GameData;
using Game.Core.Scene;
using Game.GameModule;
using UnityEngine;

namespace Game.Module.Player
{
    /// <summary>
    /// 射出去的武器：受重力飞行，打到对手身体、地面或者飞出场景
    /// </summary>
    public class PlayerArrow : MonoBehaviour
    {
        public int myRound;
        private Rigidbody2D myRig;
        private GameObject tail_g;
        private WeaponInfo weapon;
        private bool isFury;
        private bool isFlying;
        private bool landed;
        //分裂出来的武器记住原来那支
        private PlayerArrow mainArrow;

        void Awake()
        {
            myRig = GetComponent<Rigidbody2D>();
            tail_g = transform.Find("tail").gameObject;
        }

        public void UseTail(bool _use)
        {
            tail_g.SetActive(_use);
        }

        public void StartFly(int _weaponId, Vector3 _direction, float _force, bool _isLeft, bool _isFury)
        {
            // Folds force into the vector: direction (0.6, 0.8) at force 0.5 becomes (0.3, 0.4),
            // so the launch velocity is that times ArrowSpeed.
            StartFly(_weaponId, _direction * _force, _isFury);
        }

        public void StartFly(int _weaponId, Vector3 _direction, bool _isFury)
        {
            GameModuleBase module = GameModuleDataManager.Instance.CurrentGameModule();
            weapon = GameDataManager.Instance.weaponsDic[_weaponId];
            isFury = _isFury;
            myRound = module.round;
            // Split copies leave the original as module.curArrow.
            if (mainArrow == null)
            {
                module.curArrow = this;
            }
            isFlying = true;
            landed = false;
            UseTail(true);
            myRig.simulated = true;
            myRig.velocity = _direction * AppConst.ArrowSpeed;
        }

        void Update()
        {
            if (!isFlying)
            {
                return;
            }
            GameModuleBase module = GameModuleDataManager.Instance.CurrentGameModule();
            Vector2 v = myRig.velocity;
            // Points the nose along the velocity: v = (1, 1) gives 45 degrees and v = (-1, 0)
            // gives 180.
            transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg);
            // Past ±ArrowXMax the flight ends. Only the weapon that IsLast reports tells the
            // module, and the object is always destroyed.
            if (Mathf.Abs(transform.position.x) > AppConst.ArrowXMax)
            {
                Stop();
                if (IsLast())
                {
                    module.ArrowOverTheScene();
                }
                Destroy(gameObject);
                return;
            }
            // 激光飞到对手头顶时向下发射
            if (weapon.attack_type == 3 && Mathf.Abs(transform.position.x - module.anOtherPlayerPos.x) < weapon.attack_type_value)
            {
                Burst();
                return;
            }
            // 飞行中点一下屏幕使用武器技能：分裂成三支
            if (Input.GetMouseButtonDown(0) && weapon.skill_type == 1 && mainArrow == null && module.CanUseWeaponSkill())
            {
                if (AppSceneManager.Instance.CurrentSceneType == SceneType.PVPGameScene)
                {
                    Singleton<PvPGameProxy>.Instance.SendUseWeaponSkill(transform.position, weapon.skill_type, v);
                }
                else
                {
                    Split();
                }
            }
        }

        public void Split()
        {
            LogFramework.LogController.Log(this, "武器分裂");
            GameModuleDataManager.Instance.CurrentGameModule().WeaponSplit(2);
            // i takes -1 and 1, so with a SplitAngle of 10 two copies head 10 degrees either side
            // while the original flies on. Dividing by ArrowSpeed undoes StartFly's multiply,
            // keeping the current speed.
            for (int i = -1; i <= 1; i += 2)
            {
                GameObject go = Instantiate(gameObject, transform.position, transform.rotation);
                PlayerArrow arrow = go.GetComponent<PlayerArrow>();
                arrow.mainArrow = this;
                arrow.StartFly(weapon.weapon_id, Quaternion.Euler(0, 0, i * AppConst.SplitAngle) * myRig.velocity / AppConst.ArrowSpeed, isFury);
            }
        }

        private void OnTriggerEnter2D(Collider2D _other)
        {
            if (!isFlying)
            {
                return;
            }
            GameModuleBase module = GameModuleDataManager.Instance.CurrentGameModule();
            PlayerRigidbodyItem item = _other.GetComponent<PlayerRigidbodyItem>();
            // Only parts whose controller is not the attacker count as a body hit.
            if (item != null && item.myController.userId != module.AttackUserId)
            {
                if (weapon.attack_type != 1)
                {
                    Burst();
                    return;
                }
                Stop();
                landed = true;
                transform.SetParent(item.transform);
                // 伤害 = 部位伤害 * 武器攻击力百分比，狂暴再加成
                float damage = AppConst.BodyHarms[item.bodyPart] * weapon.attack_value * 0.01f;
                if (isFury)
                {
                    // With a BodyHarms value of 100 and attack_value 80 the damage is 80. Fury
                    // with effect_value 50 raises it to 120, and the int cast drops any fraction.
                    damage *= 1 + GameDataManager.Instance.skillDic[3].effect_value * 0.01f;
                }
                module.LoseHp((int)damage, item.bodyPart);
                item.myController.SetAnimaorState(AnimationType.Animation_None);
                item.myController.StickArrow(gameObject);
                // For the original this short-circuits, skipping IsLast and LookatAnother. Its
                // landed flag was already set above, for the copies to read.
                if (mainArrow != null && IsLast())
                {
                    module.LookatAnother(true);
                }
            }
            else if (_other.gameObject.layer == AppConst.GroundLayer)
            {
                if (weapon.attack_type != 1)
                {
                    Burst();
                    return;
                }
                Stop();
                LogFramework.LogController.Log(this, "武器落地 " + transform.position);
                UseTail(false);
                module.AddGroundArrow(this);
                if (IsLast())
                {
                    module.LookatAnother(false);
                }
            }
        }

        //爆炸和激光：交给模块计算范围伤害
        private void Burst()
        {
            Stop();
            GameModuleBase module = GameModuleDataManager.Instance.CurrentGameModule();
            if (weapon.attack_type == 2)
            {
                module.WeaponExplode(transform.position, weapon.weapon_id);
            }
            else
            {
                module.WeaponLaser(transform.position, weapon.weapon_id);
            }
            // Marks this weapon landed and counts a copy. Burst itself never calls LookatAnother
            // or ArrowOverTheScene.
            IsLast();
            Destroy(gameObject);
        }

        private void Stop()
        {
            isFlying = false;
            // With simulated off the body and its colliders stop. isFlying false makes Update and
            // later triggers return early.
            myRig.simulated = false;
        }

        //分裂出来的先收集，全部落下后最后一支负责换人
        private bool IsLast()
        {
            // Every call marks this weapon landed, and for a copy also calls CollectWeapon. It
            // returns true only when splitNum is 0 and this is the original or the original has
            // landed.
            landed = true;
            GameModuleBase module = GameModuleDataManager.Instance.CurrentGameModule();
            if (mainArrow != null)
            {
                module.CollectWeapon();
            }
            return module.splitNum == 0 && (mainArrow == null || mainArrow.landed);
        }
    }
}
