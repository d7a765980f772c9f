/*
 * Small hall types: a gold and diamond pair, the weapon or skill kind, a component tagging an icon
 * with its bag id and kind, and module singletons. Each module's Init loads one panel prefab onto
 * the view layer. TaskModule also routes task results into HallModule.
 */
using Game.Core.Canvas;
using Game.Core.GameData;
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

    /// <summary>
    /// 武器或技能图标上记着它的编号和种类
    /// </summary>
    public class WeaponTipsCol : MonoBehaviour
    {
        public int bagId;
        public TipType tipType;
    }

    public class ChangeSkillModule : ModuleSingleton<ChangeSkillModule>
    {
        public override void Init()
        {
            InitPanel("Prefabs/UI/Hall/SkillPanel", UICanvasManager.PanelLayer.ViewLayer);
        }
    }

    public class ChangeWeaponModule : ModuleSingleton<ChangeWeaponModule>
    {
        //1 副武器 A，2 副武器 B
        public int weaponPos;

        public override void Init()
        {
            InitPanel("Prefabs/UI/Hall/WeaponPanel", UICanvasManager.PanelLayer.ViewLayer);
        }
    }

    public class StoreModule : ModuleSingleton<StoreModule>
    {
        public override void Init()
        {
            InitPanel("Prefabs/UI/Hall/StorePanel", UICanvasManager.PanelLayer.ViewLayer);
        }
    }

    public class TaskModule : ModuleSingleton<TaskModule>
    {
        public override void Init()
        {
            InitPanel("Prefabs/UI/Hall/TaskPanel", UICanvasManager.PanelLayer.ViewLayer);
        }

        public void TaskResult(string _result)
        {
            // The result string goes to HallModule.FillTable together with the task dictionary and
            // a selector that keys each item by task_id.
            Singleton<HallModule>.Instance.FillTable(_result, Singleton<GameDataManager>.Instance.allTaskInfoDic, item => item.task_id);
        }
    }
}
