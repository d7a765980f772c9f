/*
 * One slot in the weapon picker. SetInfo stores a weapon id, shows the slot and loads its icon; a
 * click asks the current battle module to switch to that weapon. PVE switches at once, while PVP
 * sends a request and switches when the broadcast arrives.
 */
using Game.Core.GameData;
using Game.Core.Resource;
using UnityEngine;
using UnityEngine.UI;

namespace Game.GameModule
{
    /// <summary>
    /// 武器窗口里的一格，点击换成这个武器
    /// </summary>
    public class WeaponItem : MonoBehaviour
    {
        public Image icon_i;
        private int weaponId;

        void Awake()
        {
            // weaponId is read at click time, so the value from the latest SetInfo is used.
            GetComponent<Button>().onClick.AddListener(() => GameModuleDataManager.Instance.CurrentGameModule().ChangeWeapon(weaponId));
        }

        public void SetInfo(int _weaponId)
        {
            weaponId = _weaponId;
            gameObject.SetActive(true);
            // The weapon id must be a key of weaponsDic; the icon is applied in the callback.
            ResourcesManager.Instance.LoadSpriteFromGameobject("Prefabs/Sprite/weapon/Game/" + GameDataManager.Instance.weaponsDic[_weaponId].weapon_file,
                (sprite) => { icon_i.sprite = sprite; }, false, true);
        }
    }
}
