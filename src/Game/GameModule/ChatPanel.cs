/*
 * Sets up the preset-chat window: Awake wires the OK button and the full-screen background to
 * ClosePanel, then binds each of the five dialog items to its phrase index. Opening and closing
 * both run a 0.3 s zoom animation on window/back.
 */
using UnityEngine;

using UnityEngine.UI;

using Game.Core.Const;

using Game.Core.PanelAnimation;

namespace Game.GameModule
{
    public class ChatPanel : MonoBehaviour, IPanel
    {
        public Button close_B;

        public Button closeBig_B;

        /// <summary>
        /// Must match the items named "dialogItem (0)" through "dialogItem (4)" under the scroll
        /// content; a missing one makes Find return null and GetComponent throw.
        /// </summary>
        private int itemsNum = 5;

        private GameObject window_g;

        private GameObject back_g;

        public ChatItem[] chatItems;

        void Awake()
        {
            close_B = transform.Find("window/back/okBtn").GetComponent<Button>();
            closeBig_B = transform.Find("background").GetComponent<Button>();
            window_g = transform.Find("window").gameObject;
            back_g = transform.Find("window/back").gameObject;

            close_B.onClick.AddListener(ClosePanel);
            closeBig_B.onClick.AddListener(ClosePanel);

            chatItems = new ChatItem[itemsNum];
            for (int i = 0; i < itemsNum; i++)
            {
                chatItems[i] = transform.Find(string.Format("window/back/Scroll View/Viewport/Content/dialogItem ({0})",i)).GetComponent<ChatItem>();
                // Item i shows and sends chatWords[i].
                chatItems[i].Init(i);
            }
        }

        public void ClosePanel()
        {
            PanelAnimationBase animation = new ZoomAnimation(back_g, this.gameObject, 0.3f);
            animation.PlayClose(false);
        }

        public void ShowPanel()
        {
            PanelAnimationBase animation = new ZoomAnimation(back_g, this.gameObject, 0.3f);
            animation.PlayOpen();
        }

        public void HidePanel(bool destroyAfterAnimation = true)
        {
        }
    }
}
