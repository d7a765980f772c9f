/*
 * Settings popup. Init loads the panel and wires its btnComment child, and a click loads the
 * comment prefab asynchronously and shows it on the view layer.
 */
using Game.Core.Canvas;
using Game.Core.Resource;
using Game.Core.XLua;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Module.Setting
{
    /// <summary>
    /// 设置弹窗，评分按钮打开评论面板
    /// </summary>
    public class SettingModule : ModuleSingleton<SettingModule>
    {
        public override void Init()
        {
            InitPanel("Prefabs/UI/Hall/SettingPanel", UICanvasManager.PanelLayer.ViewLayer);
            Button btnComment = panel.transform.Find("btnComment").GetComponent<Button>();
            // Removing before adding keeps a single listener even if Init runs more than once.
            btnComment.onClick.RemoveListener(BtnCommentClick);
            btnComment.onClick.AddListener(BtnCommentClick);
        }

        void BtnCommentClick()
        {
            // A fresh local on every click, so each ShowPanel call gets a new empty reference.
            GameObject commentPanel = null;
            Singleton<ResourcesManager>.Instance.LoadAsset("Prefabs/UI/Hall/CommentPanel", (GameObject go) =>
            {
                Singleton<UICanvasManager>.Instance.ShowPanel(ref commentPanel, go, UICanvasManager.PanelLayer.ViewLayer, UICanvasManager.PanelMode.Normal, false, false);
            });
        }
    }
}
