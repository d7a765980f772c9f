/*
 * Reads Android device status by calling int-returning static methods on one Java class, creating
 * a new AndroidJavaClass on every call, so each getter depends on that class being present in the
 * Android build.
 */
using UnityEngine;

namespace Game.Core.DeviceInfo
{
    /// <summary>
    /// 安卓设备信息：电量、充电状态、信号强度
    /// </summary>
    public class DeviceInfoManager : Singleton<DeviceInfoManager>
    {
        private const string DeviceClass = "com.game.device.DeviceInfo";

        public int GetAndroidBatteryLevel()
        {
            return CallDevice("getBatteryLevel");
        }

        //1 充电中
        public int GetAndroidBatteryState()
        {
            return CallDevice("getBatteryState");
        }

        public int GetAndroidSingalStrength()
        {
            return CallDevice("getSignalStrength");
        }

        public int GetAndroidWifiStrength()
        {
            return CallDevice("getWifiStrength");
        }

        private int CallDevice(string method)
        {
            return new AndroidJavaClass(DeviceClass).CallStatic<int>(method);
        }
    }
}
