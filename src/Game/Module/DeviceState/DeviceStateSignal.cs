/*
 * Shows a three-colour signal icon from Unity's reachability and the Android signal strength.
 * Polling runs once a second while the component is enabled: OnEnable starts it and OnDisable or
 * OnDestroy cancels it, and Start shows green and updates once immediately.
 */
using UnityEngine;

using Game.Core.DeviceInfo;

using UnityEngine.UI;

namespace Game.Module.DeviceState
{
    public class DeviceStateSignal : MonoBehaviour
    {
        [SerializeField]
        private Image wifiRed;

        [SerializeField]
        private Image wifiYellow;

        [SerializeField]
        private Image wifiGreen;

        // Use this for initialization
        void Start()
        {
            EnableOneImage(wifiGreen);
            UpdateWifiState();
        }

        /// <summary>
        /// OnEnable runs before Start, so the first repeating call is already queued when Start
        /// shows green.
        /// </summary>
        void OnEnable()
        {
            InvokeRepeating("UpdateWifiState",1f,1f);
        }

        /// <summary>
        /// No connection always shows red; mobile data reads the carrier signal strength and a
        /// local network reads the wifi strength, both mapped the same way.
        /// </summary>
        private void UpdateWifiState()
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                EnableOneImage(wifiRed);
            }
            else if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
            {
                int level = -1;
			    level = DeviceInfoManager.Instance.GetAndroidSingalStrength();
			    // Levels -1 and 1 give red, 2 and 3 yellow, 4 and 5 green; any other value, such
			    // as 0, leaves the previous icon unchanged.
			    if(level == -1||level==1)
			    {
                    EnableOneImage(wifiRed);
			    }
			
			    if(level==2||level==3)
			    {
                    EnableOneImage(wifiYellow);
			    }

			    if(level==4||level==5)
			    {
                    EnableOneImage(wifiGreen);
			    }
            }
            else if(Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
            {
                int level = -1;
			    level = DeviceInfoManager.Instance.GetAndroidWifiStrength();
			
			    if(level == -1||level==1)
			    {
                    EnableOneImage(wifiRed);
			    }
			
			    if(level==2||level==3)
			    {
                    EnableOneImage(wifiYellow);
			    }

			    if(level==4||level==5)
			    {
                    EnableOneImage(wifiGreen);
			    }
		    }
        }

        /// <summary>
        /// Stopped on disable as well as destroy; OnEnable starts polling again.
        /// </summary>
        void OnDisable()
        {
            CancelInvoke("UpdateWifiState");
        }

        void OnDestroy()
        {
            CancelInvoke("UpdateWifiState");
        }

        private void EnableOneImage(Image image)
        {
            wifiRed.enabled = false;
            wifiYellow.enabled = false;
            wifiGreen.enabled = false;
            image.enabled = true;
        }
    }
}
