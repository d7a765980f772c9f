/*
 * Marker for the opponent that shows their head icon and their distance in whole metres. The
 * caller sets visibility, icon and distance separately.
 */
using Game.Core.GameData;
using Game.Core.Resource;
using UnityEngine;
using UnityEngine.UI;

namespace Game.GameModule
{
    /// <summary>
    /// 对手的距离标识：头像和米数
    /// </summary>
    public class MeterItem : MonoBehaviour
    {
        public Image head_i;
        public Text meter_t;

        public void SetEnable(bool _enable)
        {
            gameObject.SetActive(_enable);
        }

        public void SetHeadImage(int _personId)
        {
            // The sprite is applied in the callback rather than returned. The persona id must be a
            // key of personasDic.
            ResourcesManager.Instance.LoadSpriteFromGameobject("Prefabs/UI/Icon/PlayerIcon/" + GameDataManager.Instance.personasDic[_personId].persona_file,
                (sprite) => { head_i.sprite = sprite; }, false, true);
        }

        public void SetMeter(int _meter)
        {
            // For example, 37 shows as "37m".
            meter_t.text = _meter + "m";
        }
    }
}
