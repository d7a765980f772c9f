/*
 * Loading screen module that puts its panel on the view layer in Init. CanDispear only hides that
 * panel, and does nothing if none exists.
 */
using Game.Core.Canvas;
using Game.Core.XLua;

namespace Game.Module.Loading
{
    /// <summary>
    /// 加载界面：数据到齐前盖在最上层
    /// </summary>
    public class LoadingModule : ModuleSingleton<LoadingModule>
    {
        public override void Init()
        {
            InitPanel("Prefabs/UI/Loading/LoadingPanel", UICanvasManager.PanelLayer.ViewLayer);
        }

        public void CanDispear()
        {
            if (panel != null)
            {
                panel.SetActive(false);
            }
        }
    }
}
