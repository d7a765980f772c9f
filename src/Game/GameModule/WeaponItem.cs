using UnityEngine;

namespace Game.GameModule
{
    public class WeaponItem : MonoBehaviour
    {
        public void SetInfo(int _weaponId)
        {
        }
    }
}
