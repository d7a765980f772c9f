/*
 * Field-only records for personas, weapons, skills and tasks, which GameDataManager keeps in
 * dictionaries keyed by their id fields.
 */
namespace Game.Core.Config.TableData
{
    public class PersonaInfo
    {
        public int persona_id;
        public string persona_name;
        public string persona_file;
        public int persona_hp;
        /// <summary>
        /// A weapon id of 0 marks an empty slot, and BattleGameModule.CurPlayerWeapons skips it.
        /// </summary>
        public int main_weapon_id;
        public int other_weapon_a_id;
        public int other_weapon_b_id;
        public bool is_owned;
    }

    public class WeaponInfo
    {
        public int weapon_id;
        public string weapon_name;
        public string weapon_file;
        //1 插入 2 爆炸 3 激光
        public int attack_type;
        //伤害百分比
        public int attack_value;
        //爆炸半径或激光宽度
        public float attack_type_value;
        //0 没有 1 分裂
        public int skill_type;
    }

    public class SkillInfo
    {
        public int skill_id;
        public string skill_name;
        public string skill_file;
        public int effect_value;
    }

    public class TaskInfo
    {
        public int task_id;
        public string task_name;
        public int All_time;
        public int finished_time;
        public bool is_received;
    }
}
