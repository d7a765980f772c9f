using UnityEngine;

namespace Game.GameModule
{
    public class MeterItem : MonoBehaviour
    {
        public void SetEnable(bool _enable)
        {
        }

        public void SetHeadImage(int _personId)
        {
        }

        public void SetMeter(int _meter)
        {
        }
    }
}
