using System.Collections.Generic;
using UnityEngine;

namespace Game.GameModule
{
    public class PVPGameModule : GameModuleSingleton<PVPGameModule>
    {
        public long curAttackUserid;

        public void LoadSceneResult()
        {
        }

        public void ResetPlayerPos(long _userId, float _x, float _y)
        {
        }

        public void ChangeWeaponResult(long _userId, int _weaponId)
        {
        }

        public void ChangeAngleResult(float _x, float _y, float _force)
        {
        }

        public void ThrowWeaponResult(float _x, float _y, float _force)
        {
        }

        public void UseWeaponSkillResult(Vector3 _pos, int _type, Vector3 _direction)
        {
        }

        public void CalculateHp(int _remainderHp, int _damage)
        {
        }

        public void UseSkillResult(int _skillId, int _seed)
        {
        }

        public void GetChatResult(long _userId, int _id)
        {
        }

        public void SendDeath(int _type, long _userId)
        {
        }

        public override void ShowRound(bool _active)
        {
        }

        public override List<int> CurPlayerWeapons()
        {
            return new List<int>();
        }
    }
}
