/*
 * Puts panels under named layer objects of a per-scene root, which GetLayer builds with MainLayer
 * and ViewLayer children on first use and again whenever a scene load has destroyed it. ShowPanel
 * takes the caller's panel handle by ref: the first call instantiates the prefab under the layer,
 * later calls only reactivate that instance, and both then call its IPanel.ShowPanel.
 */
using UnityEngine;

namespace Game.Core.Canvas
{
    /// <summary>
    /// 场景里的画布，每个层一个子物体
    /// </summary>
    public class UICanvasManager : Singleton<UICanvasManager>
    {
        public enum PanelLayer
        {
            MainLayer,
            ViewLayer
        }

        public enum PanelMode
        {
            Normal
        }

        private GameObject canvas;

        /// <summary>
        /// The ref handle is the only record of the instance, so a caller that passes a fresh null
        /// local gets a new copy every time.
        /// </summary>
        public void ShowPanel(ref GameObject panel, GameObject prefab, PanelLayer layer, PanelMode mode, bool isCache, bool isAnimation)
        {
            if (panel == null)
            {
                panel = Object.Instantiate(prefab, GetLayer(layer));
            }
            else
            {
                panel.SetActive(true);
            }
            IPanel iPanel = panel.GetComponent<IPanel>();
            if (iPanel != null)
            {
                iPanel.ShowPanel();
            }
        }

        Transform GetLayer(PanelLayer layer)
        {
            // 画布属于场景，切换场景后重新创建
            if (canvas == null)
            {
                canvas = new GameObject("Canvas");
                new GameObject(PanelLayer.MainLayer.ToString()).transform.SetParent(canvas.transform);
                new GameObject(PanelLayer.ViewLayer.ToString()).transform.SetParent(canvas.transform);
            }
            // Layer objects are named after the enum values, so a lookup by ToString finds them.
            return canvas.transform.Find(layer.ToString());
        }
    }
}
