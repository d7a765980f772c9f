/*
 * Drives the battery indicator: it polls the Android battery level and state once a second,
 * starting in Start and stopping in OnDestroy, and shows one coloured bar filled to the level
 * along with a charging icon.
 */
using UnityEngine;

using UnityEngine.UI;

using Game.Core.DeviceInfo;

namespace Game.Module.DeviceState
{
    public class DeviceStateBattery : MonoBehaviour
    {
        [SerializeField]
        private Image chargingImage;

        [SerializeField]
        private Image batteryRed;

        [SerializeField]
        private Image batteryYellow;

        [SerializeField]
        private Image batteryGreen;

        private int batteryLevel;

        private bool isCharging;

        // Use this for initialization
        void Start()
        {
            RefreshBattery();
            InvokeRepeating("RefreshBattery", 1.0f, 1.0f);
        }

        private void RefreshBattery()
        {
            batteryLevel = DeviceInfoManager.Instance.GetAndroidBatteryLevel();
            // Only a state value of 1 counts as charging.
            isCharging = (DeviceInfoManager.Instance.GetAndroidBatteryState() == 1);
            RefreshUI();
        }

        private void RefreshUI()
        {
            // The level is read as a percentage: 42 gives fill 0.42 and the green bar, 30 the
            // yellow bar, 15 or lower the red bar.
            float fill = batteryLevel / 100f;
            if (batteryLevel <= 15)
            {
                EnableOneImage(batteryRed, fill);
            }
            else if (batteryLevel <= 30)
            {
                EnableOneImage(batteryYellow, fill);
            }
            else
            {
                EnableOneImage(batteryGreen, fill);
            }
            chargingImage.enabled = isCharging;
        }

        /// <summary>
        /// Disables all three bars before enabling the chosen one, so only one is visible at a
        /// time.
        /// </summary>
        private void EnableOneImage(Image image, float fill)
        {
            batteryRed.enabled = false;
            batteryYellow.enabled = false;
            batteryGreen.enabled = false;
            image.enabled = true;
            image.fillAmount = fill;
        }

        void OnDestroy()
        {
            CancelInvoke("RefreshBattery");
        }
    }
}
