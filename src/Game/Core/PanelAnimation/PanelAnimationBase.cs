/*
 * Defines panel open and close animations over two objects: back is the part that is scaled, and
 * panel is the object that is shown, hidden or destroyed. ZoomAnimation activates the panel and
 * grows back from zero. On close it shrinks back and, at the end, destroys or deactivates the
 * panel.
 */
using DG.Tweening;
using UnityEngine;

namespace Game.Core.PanelAnimation
{
    /// <summary>
    /// 面板打开关闭动画
    /// </summary>
    public abstract class PanelAnimationBase
    {
        protected GameObject back;
        protected GameObject panel;
        protected float time;

        protected PanelAnimationBase(GameObject _back, GameObject _panel, float _time)
        {
            back = _back;
            panel = _panel;
            time = _time;
        }

        public abstract void PlayOpen();

        public abstract void PlayClose(bool destroy);
    }

    /// <summary>
    /// 缩放动画：打开从 0 放大到 1，关闭缩小到 0 后隐藏或销毁面板；不受 Time.timeScale 影响，暂停时也能播放
    /// </summary>
    public class ZoomAnimation : PanelAnimationBase
    {
        public ZoomAnimation(GameObject _back, GameObject _panel, float _time) : base(_back, _panel, _time)
        {
        }

        public override void PlayOpen()
        {
            panel.SetActive(true);
            back.transform.localScale = Vector3.zero;
            back.transform.DOScale(Vector3.one, time).SetUpdate(true);
        }

        public override void PlayClose(bool destroy)
        {
            // The hide or destroy runs only from OnComplete, so a tween killed without completing,
            // as DOTween.KillAll(false) on scene exit does, leaves the panel as it was.
            back.transform.DOScale(Vector3.zero, time).SetUpdate(true).OnComplete(() =>
            {
                if (destroy)
                {
                    Object.Destroy(panel);
                }
                else
                {
                    panel.SetActive(false);
                }
            });
        }
    }
}
