using Game.Core.XLua;

namespace Game.Module.Loading
{
    public class LoadingModule : ModuleSingleton<LoadingModule>
    {
        public void CanDispear()
        {
        }
    }
}
