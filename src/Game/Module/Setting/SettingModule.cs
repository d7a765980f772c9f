using Game.Core.XLua;

namespace Game.Module.Setting
{
    public class SettingModule : ModuleSingleton<SettingModule>
    {
    }
}
