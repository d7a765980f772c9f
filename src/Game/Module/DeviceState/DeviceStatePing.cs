/*
 * Shows network latency to the server address taken from LoginModule in Start. Only one Ping is in
 * flight at a time: Update polls it each frame, and once it finishes stores its time, destroys it
 * and schedules the next SendPing one second later. Every frame the latest delay is drawn as
 * coloured text with a matching wifi icon.
 */
using UnityEngine;

using UnityEngine.UI;
using Game.Utils.UGUI;

namespace Game.Module.DeviceState
{
    using Login;
    public class DeviceStatePing : MonoBehaviour
    {
        [SerializeField]
        private Text pingText;

        [SerializeField]
        private Image wifiRed;

        [SerializeField]
        private Image wifiYellow;

        [SerializeField]
        private Image wifiGreen;

        private string IP = "203.0.113.10";  //default

        private Ping ping;

        /// <summary>
        /// Starts at 0, so "0ms" in green shows until the first ping completes.
        /// </summary>
        private float delayTime;

        private string pingStr = string.Empty;

        private string color = string.Empty;

        // Use this for initialization
        void Start()
        {
            pingText.text = string.Empty;
            IP = LoginModule.Instance.ServerIPFromHttp;
            SendPing();
        }

        // Update is called once per frame
        void Update()
        {
            // A negative time is shown as 460 ms, which falls in the red band.
            if (delayTime < 0)
                delayTime = 460;
            pingStr = delayTime.ToString() + "ms";
            // Bands: under 100 green, 100 up to 250 yellow, 250 and above red; e.g. 180 shows
            // "180ms" in FF9F00 with the yellow icon.
            if (delayTime < 100)
            {
                color = "14E358";
                EnableOneImage(wifiGreen);
            }
            else if (delayTime < 250)
            {
                color = "FF9F00";
                EnableOneImage(wifiYellow);
            }
            else
            {
                color = "EC3232";
                EnableOneImage(wifiRed);
            }
            //show ping
            pingText.text = RichTextUtils.GetColoredString(pingStr,color);

            //PING
            if (ping != null && ping.isDone)
            {
                delayTime = ping.time;
                ping.DestroyPing();
                ping = null;
                Invoke("SendPing", 1f);
            }
        }

        private void EnableOneImage(Image image)
        {
            wifiRed.enabled = false;
            wifiYellow.enabled = false;
            wifiGreen.enabled = false;
            image.enabled = true;
        }

        private void SendPing()
        {
            ping = new Ping(IP);
        }

        void OnDestroy()
        {
            if (ping != null)
            {
                ping.DestroyPing();
            }
        }
    }
}
