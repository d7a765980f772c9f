using Game.Core.XLua;
using UnityEngine;

namespace Game.Module.Hall
{
    public class VideoObj
    {
        public int user_gold;
        public int user_diamonds;
    }

    public enum TipType
    {
        weapon,
        skill
    }

    public class WeaponTipsCol : MonoBehaviour
    {
        public int bagId;
        public TipType tipType;
    }

    public class ChangeSkillModule : ModuleSingleton<ChangeSkillModule>
    {
    }

    public class ChangeWeaponModule : ModuleSingleton<ChangeWeaponModule>
    {
        public int weaponPos;
    }

    public class StoreModule : ModuleSingleton<StoreModule>
    {
    }

    public class TaskModule : ModuleSingleton<TaskModule>
    {
        public void TaskResult(string _result)
        {
        }
    }
}
