/*
 * Shared hall popup frame. The close button destroys the whole popup object, whatever argument
 * HidePanel receives, and ShowPanel does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.Module.Hall
{
    /// <summary>
    /// 大厅弹窗共用的面板：标题和关闭按钮
    /// </summary>
    public class PopupPanel : MonoBehaviour, IPanel
    {
        public Text txtTitle;
        public Button btnClose;

        void Awake()
        {
            btnClose.onClick.AddListener(() => HidePanel());
        }

        public void ShowPanel()
        {
        }

        public void HidePanel(bool destroyAfterAnimation = true)
        {
            Destroy(gameObject);
        }
    }
}
