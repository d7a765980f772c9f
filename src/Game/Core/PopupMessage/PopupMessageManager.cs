/*
 * Shows a text tip by instantiating a tip prefab on the view layer, setting its child Text, and
 * destroying it after a delay through a DOTween sequence callback.
 */
using DG.Tweening;
using Game.Core.Canvas;
using Game.Core.Resource;
using LogFramework;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Core.PopupMessage
{
    public enum TipPosition
    {
        Top,
        Middle,
        Bottom
    }

    /// <summary>
    /// 飘字提示，显示几秒后销毁
    /// </summary>
    public class PopupMessageManager : Singleton<PopupMessageManager>
    {
        public void ShowTip(string text, TipPosition position, float seconds)
        {
            LogController.Log(this, "提示 " + text);
            ResourcesManager.Instance.LoadAsset("Prefabs/UI/Tip/TipPanel", go =>
            {
                // A fresh null handle makes ShowPanel create a new tip on every call; loading and
                // ShowPanel both run synchronously, so tip is set before the next line.
                GameObject tip = null;
                UICanvasManager.Instance.ShowPanel(ref tip, go, UICanvasManager.PanelLayer.ViewLayer, UICanvasManager.PanelMode.Normal, false, false);
                tip.transform.Find("Text").GetComponent<Text>().text = text;
                DOTween.Sequence().InsertCallback(seconds, () => Object.Destroy(tip));
            });
        }
    }
}
