/*
 * Panel component with a settable IsOpen flag; its IPanel show and hide methods do nothing.
 */
using UnityEngine;

namespace Game.Module.DeviceState
{
    public class DeviceStatePanel : MonoBehaviour, IPanel
    {
        public bool IsOpen
        {
            get;
            set;
        }

        public void HidePanel(bool destroyAfterAnimation = true)
        {

        }

        public void ShowPanel()
        {

        }
    }
}
