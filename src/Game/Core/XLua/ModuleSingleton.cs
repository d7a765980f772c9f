/*
 * Base for module singletons whose subclasses override Init. InitPanel loads a prefab and shows it
 * through the panel field, so the instance is created once and reactivated afterwards until a
 * scene load destroys it; CreatePanel simply calls Init.
 */
using Game.Core.Canvas;
using Game.Core.Resource;
using UnityEngine;

namespace Game.Core.XLua
{
    /// <summary>
    /// 模块单例：Init 里加载自己的面板，CreatePanel 打开它
    /// </summary>
    public class ModuleSingleton<T> : Singleton<T> where T : class, new()
    {
        protected GameObject panel;

        public virtual void Init()
        {
        }

        public void InitPanel(string path, UICanvasManager.PanelLayer layer)
        {
            ResourcesManager.Instance.LoadAsset(path, go =>
            {
                UICanvasManager.Instance.ShowPanel(ref panel, go, layer, UICanvasManager.PanelMode.Normal, false, false);
            });
        }

        public virtual void CreatePanel()
        {
            Init();
        }
    }
}
