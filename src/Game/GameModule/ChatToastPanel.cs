/*
 * Shows chat phrases as short-lived toasts in two fixed slots, toastItem (0) and toastItem (1).
 * ShowOneToast replaces whatever the slot holds with a freshly loaded toast prefab and schedules
 * the matching HideToast_ method by name to clear it two seconds later.
 */
using UnityEngine;

using Game.Core.Const;

using UnityEngine.UI;

using Game.Core.Resource;

namespace Game.GameModule
{
    public class ChatToastPanel : MonoBehaviour, IPanel
    {

        public GameObject[] toastItems;

        private int curFontsize;

        // Use this for initialization
        void Start()
        {
            toastItems = new GameObject[2];
            for (int i = 0; i < 2; i++)
            {
                toastItems[i] = transform.Find(string.Format("toastItem ({0})", i)).gameObject;
            }
        }

        /// <summary>
        /// _index must be 0 or 1, because it picks both the slot and the HideToast_0 or HideToast_1
        /// method name. For example ShowOneToast(1, 3) shows chatWords[3] in slot 1; calling it
        /// again within 2 s cancels the pending HideToast_1 first, so the new toast stays its full
        /// 2 s.
        /// </summary>
        public void ShowOneToast(int _index,int _id)
        {
            string invokeString = string.Format("HideToast_{0}",_index);
            try{
                CancelInvoke(invokeString);
            }catch{

            }
            if (toastItems[_index].transform.childCount > 0)
            {
                Destroy(toastItems[_index].transform.GetChild(0).gameObject);
            }
            ResourcesManager.Instance.LoadAsset("Prefabs/UI/Game/Item/toastItem", (GameObject go) =>
            {
                GameObject temp = Instantiate(go, toastItems[_index].transform.position, Quaternion.identity);
                temp.transform.SetParent(toastItems[_index].transform);
                temp.transform.Find("words").GetComponent<Text>().text = AppConst.chatWords[_id];
            }, false, true);
            Invoke(invokeString, 2f);
        }

        private void HideToast_0()
        {
            if (toastItems[0].transform.childCount > 0)
            {
                Destroy(toastItems[0].transform.GetChild(0).gameObject);
            }
        }

        private void HideToast_1()
        {
            if (toastItems[1].transform.childCount > 0)
            {
                Destroy(toastItems[1].transform.GetChild(0).gameObject);
            }
        }

        public void HidePanel(bool destroyAfterAnimation = true)
        {

        }

        public void ShowPanel()
        {

        }

    }
}
