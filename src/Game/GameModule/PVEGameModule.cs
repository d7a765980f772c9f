using System.Collections.Generic;

namespace Game.GameModule
{
    public class PVEGameModule : GameModuleSingleton<PVEGameModule>
    {
        public float bestAngle;

        public void ShowTheBestAngle()
        {
        }

        public override void ShowRound(bool _active)
        {
        }

        public override List<int> CurPlayerWeapons()
        {
            return new List<int>();
        }
    }
}
