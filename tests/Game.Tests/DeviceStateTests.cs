/*
 * Checks the device status bar by starting the device-state module after a harness reset and then
 * changing what it reads. Battery and signal values go in through the AndroidJavaClass.Readings
 * table, and reachability goes in through Application.internetReachability. Each test steps frames
 * and then sees which coloured icon under DeviceStatePanel is enabled.
 */
using Game.Module.DeviceState;
using Game.Module.Login;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class DeviceStateTests
    {
        static void ShowBar(string serverIp = "127.0.0.1")
        {
            Harness.Reset();
            LoginModule.Instance.ServerIPFromHttp = serverIp;
            DeviceStateModule.Instance.Init();
            Harness.Step(0.1f);
        }

        static string Shown(string part)
        {
            // The colours are checked in the order red, yellow, green, so the first enabled one is
            // returned; if none is enabled the result is "none".
            foreach (string colour in new[] { "red", "yellow", "green" })
            {
                if (Harness.Find<Image>("DeviceStatePanel/" + part + "/" + colour).enabled)
                {
                    return colour;
                }
            }
            return "none";
        }

        [Fact]
        public void BatteryIconFollowsTheLevelAndChargingState()
        {
            ShowBar();
            Assert.Equal("green", Shown("battery"));
            Assert.False(Harness.Find<Image>("battery/charging").enabled);

            AndroidJavaClass.Readings["getBatteryLevel"] = 15;
            AndroidJavaClass.Readings["getBatteryState"] = 1;
            // This steps 1.1 seconds of frames, within which the test expects the bar to pick up
            // the new level and charging state.
            Harness.Step(1.1f);
            Assert.Equal("red", Shown("battery"));
            // A battery level of 15 is expected as a fill of 0.15, compared to three decimals.
            Assert.Equal(0.15f, Harness.Find<Image>("battery/red").fillAmount, 3);
            Assert.True(Harness.Find<Image>("battery/charging").enabled);

            AndroidJavaClass.Readings["getBatteryLevel"] = 30;
            Harness.Step(1f);
            Assert.Equal("yellow", Shown("battery"));
        }

        [Fact]
        public void SignalIconFollowsReachabilityAndStrength()
        {
            ShowBar();
            AndroidJavaClass.Readings["getWifiStrength"] = 3;
            Harness.Step(1.1f);
            Assert.Equal("yellow", Shown("signal"));

            Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
            AndroidJavaClass.Readings["getSignalStrength"] = -1;
            Harness.Step(1f);
            Assert.Equal("red", Shown("signal"));

            // a level outside -1..5 leaves the previous icon
            AndroidJavaClass.Readings["getSignalStrength"] = 0;
            Harness.Step(1f);
            Assert.Equal("red", Shown("signal"));

            // With no reachability the icon is expected to be red even though the wifi strength is
            // 5.
            Application.internetReachability = NetworkReachability.NotReachable;
            AndroidJavaClass.Readings["getWifiStrength"] = 5;
            Harness.Step(1f);
            Assert.Equal("red", Shown("signal"));
        }

        [Fact]
        public void PingShowsTheServersTimeInItsColour()
        {
            ShowBar();
            Harness.StepUntil(() => Time.time > 1.5f);
            // the reply's time (or 460 where this machine allows no ICMP) in the colour of its band
            string text = Harness.Find<Text>("ping/text").text;
            // The tag "<color=#RRGGBB>" is 15 characters long. For "<color=#14E358>42ms</color>",
            // the number runs from index 15 up to "ms", which gives 42.
            int ms = int.Parse(text.Substring(15, text.IndexOf("ms") - 15));
            string[] band = ms < 100 ? new[] { "14E358", "green" } : ms < 250 ? new[] { "FF9F00", "yellow" } : new[] { "EC3232", "red" };
            Assert.Equal(string.Format("<color=#{0}>{1}ms</color>", band[0], ms), text);
            Assert.Equal(band[1], Shown("ping"));
        }

        [Fact]
        public void FailedPingCountsAsSlow()
        {
            ShowBar("host.invalid");
            Harness.StepUntil(() => Harness.Find<Text>("ping/text").text == "<color=#EC3232>460ms</color>");
            Assert.Equal("red", Shown("ping"));
        }
    }
}
