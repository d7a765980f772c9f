/*
 * Module singleton whose Init hands the DeviceStatePanel prefab path and the ViewLayer canvas
 * layer to InitPanel.
 */
namespace Game.Module.DeviceState
{
    using Game.Core.XLua;
    using UnityEngine;

    public class DeviceStateModule : ModuleSingleton<DeviceStateModule>
    {
        public override void Init()
        {
            InitPanel("Prefabs/DeviceState/DeviceStatePanel", Game.Core.Canvas.UICanvasManager.PanelLayer.ViewLayer);
        }
    }
}
