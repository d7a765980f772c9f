/*
 * Each chat button shows one preset phrase from AppConst.chatWords; clicking it sends that phrase
 * index through the current game module and then hides the chat panel.
 */
using UnityEngine;

using Game.Core.Const;

using UnityEngine.UI;

namespace Game.GameModule
{
    public class ChatItem : MonoBehaviour
    {
        private Button choose_B;

        private Text word_t;

        // Use this for initialization
        void Start()
        {

        }

        /// <summary>
        /// Adds a new click listener on every call, so Init must run only once per item.
        /// </summary>
        public void Init(int _index)
        {
            choose_B = transform.GetComponent<Button>();
            word_t = transform.Find("words").GetComponent<Text>();
            word_t.text = AppConst.chatWords[_index];
            choose_B.onClick.AddListener(() => { ShowWords(_index); });

        }

        private void ShowWords(int _index)
        {
            GameModuleDataManager.Instance.CurrentGameModule().SendOneChat(_index);
            GameModuleDataManager.Instance.CurrentGameModule().HideChatPanel();
        }
    }
}
