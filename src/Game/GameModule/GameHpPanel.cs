/*
 * Drives the in-match heads-up display for a two-player turn-based shooting game: HP bars, power
 * meters, aim angle and trajectory dots, wind, turn timer, weapon and skill buttons, and short
 * pop-up tips and damage numbers. Start locates every child by fixed hierarchy paths, caches them
 * in fields, and then hides most widgets. Game code calls the public methods to update the
 * display. The turn timer and the transient pop-ups run on MonoBehaviour Invoke/InvokeRepeating by
 * method name. The timer can also be stopped by the CloseGameTime event, which is registered in
 * Start and unregistered in OnDestroy.
 */
using Game.Core.Canvas;
using Game.Core.Event;
using Game.Core.GameData;
using Game.Core.PopupMessage;
using Game.Core.Resource;
using Game.Core.Scene;
using LogFramework;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game.GameModule
{
    /// <summary>
    /// Player slots are always indexed 0 and 1, which line up with
    /// GameModuleDataManager.allPersons. Every index-taking method rejects any other index with a
    /// warning instead of touching the arrays.
    /// </summary>
    public class GameHpPanel : MonoBehaviour, IPanel
    {
        public PlayerHpItem[] hpItems;
        public MeterItem[] meterItems;

        private Transform myTransform;
        public GameObject showAngle_g;
        public Text angleInfo_t;
        public Text curPlayer_t;
        public Text wind_t;
        public Text wind_direction_t;

        public Button weaponBtn;
        public Image weaponIcon;
        public Button skillBtn;
        public GameObject weaponWindow_g;
        public WeaponItem[] weapons;
        public GameObject[] windObjs;
        public Transform wind_T;
        public Button chatBtn;
        public Button pauseBtn;

        public Transform timeParent;
        public Text time_t;
        public Text round_t;
        public GameObject roundBack_g;
        /// <summary>
        /// Seconds left on the turn timer. StartTime sets it and ChangeTime counts it down once per
        /// second.
        /// </summary>
        int curTime;

        /// <summary>
        /// Aim arrow that follows the current shot. bestDirection_T is a second arrow rotated to
        /// the suggested angle, and its six images are recoloured by SetImagesColor.
        /// </summary>
        private Transform direction_T;
        private Transform bestDirection_T;
        private RectTransform directParent_T;
        private HorizontalLayoutGroup directLayout_T;
        private GameObject[] directionItems;
        private Image[] direction_images;

        public GameObject[] tip_gs;
        public GameObject tipBack_g;

        public GameObject lastShot_g;

        public GameObject damageBack_g;
        public Text damage_t;

        /// <summary>
        /// Latches true on the first ShowLastShoot call and is never reset, so the banner can
        /// appear at most once per panel instance.
        /// </summary>
        bool showLast = false;

        private void Start()
        {
            myTransform = transform;
            hpItems = new PlayerHpItem[2];
            meterItems = new MeterItem[2];
            for (int i = 0; i < 2; i++)
            {
                hpItems[i] = myTransform.Find("Top/hpItem_" + i).GetComponent<PlayerHpItem>();
                meterItems[i] = myTransform.Find("meter_" + i).GetComponent<MeterItem>();
                // Needs at least two entries in allPersons, since i runs to 1.
                hpItems[i].SetInfo(GameModuleDataManager.Instance.allPersons[i]);
            }
            showAngle_g = myTransform.Find("showAngle").gameObject;
            angleInfo_t = myTransform.Find("showAngle/Text").GetComponent<Text>();
            curPlayer_t = myTransform.Find("curPlayer/userId").GetComponent<Text>();
            wind_t = myTransform.Find("curPlayer/wind").GetComponent<Text>();
            wind_direction_t = myTransform.Find("curPlayer/wind_d").GetComponent<Text>();

            weaponBtn = myTransform.Find("weaponBtn").GetComponent<Button>();
            weaponIcon = myTransform.Find("weaponBtn/Image").GetComponent<Image>();
            weaponBtn.onClick.AddListener(ShowWeaponWindow);
            skillBtn = myTransform.Find("Guide/Skill").GetComponent<Button>();
            skillBtn.onClick.AddListener(UseSkill);
            // Hidden until game code calls ShowSkillBtn(true).
            ShowSkillBtn(false);

            weaponWindow_g = myTransform.Find("weaponGrid").gameObject;
            weaponBtn.gameObject.SetActive(false);
            weaponWindow_g.SetActive(false);
            weapons = new WeaponItem[2];
            for (int i = 0; i < 2; i++)
            {
                weapons[i] = myTransform.Find("weaponGrid/item_" + i).GetComponent<WeaponItem>();
            }
            windObjs = new GameObject[4];
            for (int i = 0; i < 4; i++)
            {
                windObjs[i] = myTransform.Find(string.Format("curPlayer/windParent/Image ({0})", i)).gameObject;
                windObjs[i].SetActive(false);
            }
            wind_T = myTransform.Find("curPlayer/wind_T");
            wind_t.text = string.Format("0");

            pauseBtn = myTransform.Find("pauseBtn").GetComponent<Button>();

            chatBtn = myTransform.Find("chatBtn/chat").GetComponent<Button>();
            chatBtn.onClick.AddListener(ShowChatPanel);

            timeParent = myTransform.Find("TimeParent");
            time_t = myTransform.Find("TimeParent/time_t").GetComponent<Text>();
            round_t = myTransform.Find("roundBack/round_t").GetComponent<Text>();
            roundBack_g = myTransform.Find("roundBack").gameObject;

            tip_gs = new GameObject[5];
            for (int i = 0; i < 5; i++)
            {
                tip_gs[i] = myTransform.Find(string.Format("tipBack/tip ({0})", i)).gameObject;
            }
            tipBack_g = myTransform.Find("tipBack").gameObject;

            // Runs only after tipBack_g is found, because HideTip uses it.
            HideTip();

            ShowRound(false);
            timeParent.gameObject.SetActive(false);
            direction_T = myTransform.Find("Direction");
            bestDirection_T = myTransform.Find("BestDirection");
            directParent_T = direction_T.Find("directionParent").GetComponent<RectTransform>();
            directLayout_T = direction_T.Find("directionParent").GetComponent<HorizontalLayoutGroup>();
            directionItems = new GameObject[6];
            direction_images = new Image[6];
            for (int i = 0; i < 6; i++)
            {
                directionItems[i] = direction_T.Find(string.Format("directionParent/Image ({0})", i)).gameObject;
                direction_images[i] = bestDirection_T.Find(string.Format("directionParent/Image ({0})", i)).GetComponent<Image>();
            }

            lastShot_g = myTransform.Find("lastShoot").gameObject;
            HideLastShoot();
            damageBack_g = myTransform.Find("damageBack").gameObject;
            damage_t = myTransform.Find("damageBack/Text").GetComponent<Text>();
            HideLoseHp();

            // The pause button is wired only for plain PVE; in every other game type it stays
            // hidden and has no listener.
            if (GameDataManager.Instance.curGameType == GameType.Game_PVE)
            {
                pauseBtn.gameObject.SetActive(true);
                pauseBtn.onClick.AddListener(ShowPause);
            }
            else
            {
                pauseBtn.gameObject.SetActive(false);
            }

            HideMeters();
            HideAngle();

            SetSkill(GameDataManager.Instance.SkillId);
            // Paired with the UnRegister in OnDestroy, so the bus does not keep calling CloseTime
            // on a destroyed panel.
            EventBus.Instance.Register(EventID.CloseGameTime, CloseTime);

            // Chat is available only while the active scene is one of the two game scenes.
            chatBtn.gameObject.SetActive(
                            AppSceneManager.Instance.CurrentSceneType == SceneType.PVEGameScene ||
                            AppSceneManager.Instance.CurrentSceneType == SceneType.PVPGameScene
                            );
        }

        public void HidePanel(bool destroyAfterAnimation = true)
        {
        }

        public void ShowPanel()
        {
        }

        void ShowChatPanel()
        {
            GameModuleDataManager.Instance.CurrentGameModule().ShowChatPanel();
        }

        /// <summary>
        /// Fills the weapon slots in list order with the current player's weapon ids. An empty list
        /// shows a tip and leaves the window closed.
        /// </summary>
        void ShowWeaponWindow()
        {
            List<int> weaponIds = GameModuleDataManager.Instance.CurrentGameModule().CurPlayerWeapons();
            if (weaponIds.Count == 0)
            {
                LogController.Log(this, "这个人根本没武器");
                PopupMessageManager.Instance.ShowTip("您没有装配武器", TipPosition.Middle, 0.5f);
                return;
            }
            for (int i = 0; i < weaponIds.Count; i++)
            {
                weapons[i].SetInfo(weaponIds[i]);
            }

            // With a single weapon, the second slot is hidden so only the filled one shows.
            if (weaponIds.Count == 1)
            {
                weapons[1].gameObject.SetActive(false);
            }

            // Toggles the window, so a second click on the button closes it.
            weaponWindow_g.SetActive(!weaponWindow_g.activeSelf);
        }

        void ShowPause()
        {
            ResourcesManager.Instance.LoadAsset("Prefabs/UI/Game/PausePanel", (go) =>
            {
                GameObject resultPanel = null;
                UICanvasManager.Instance.ShowPanel(ref resultPanel, go, UICanvasManager.PanelLayer.ViewLayer, UICanvasManager.PanelMode.Normal, false, false);
            }, false, true);
        }

        /// <summary>
        /// Cancelling first stops repeated calls from stacking two countdowns. For example,
        /// StartTime(10) shows 10'' at once, then 9'' after one second, and so on down to 0''.
        /// </summary>
        public void StartTime(int _time)
        {
            CancelInvoke("ChangeTime");
            timeParent.gameObject.SetActive(true);
            curTime = _time;
            time_t.text = string.Format("{0}''", curTime);
            InvokeRepeating("ChangeTime", 1, 1);
        }

        void ChangeTime()
        {
            curTime--;
            time_t.text = string.Format("{0}''", curTime);
            // Only the exact value 0 ends the countdown. At that point the timer is cancelled and
            // hidden.
            if (curTime == 0)
            {
                CancelTime();
                // In the PVE_like_PVP mode, a timeout also moves the view with
                // LookatAnother(false) and clears the meters. Other modes only stop the timer.
                if (GameDataManager.Instance.curGameType == GameType.Game_PVE_like_PVP)
                {
                    GameModuleDataManager.Instance.CurrentGameModule().LookatAnother(false);
                    HideMeters();
                }
            }
        }

        /// <summary>
        /// Handler for the CloseGameTime bus event; the parameter is not used.
        /// </summary>
        void CloseTime(EventParameters param)
        {
            CancelTime();
        }

        void CancelTime()
        {
            CancelInvoke("ChangeTime");
            timeParent.gameObject.SetActive(false);
        }

        /// <summary>
        /// The label sits 250 units above the head position. Force is shown as a whole percentage
        /// and the angle is truncated, so force 0.756 and angle 45.9 give "75%  45°".
        /// </summary>
        public void ShowAngle(Vector3 _headPos, Vector3 _weaponPos, float _angle, float _force)
        {
            if (!showAngle_g.activeSelf)
            {
                showAngle_g.SetActive(true);
            }

            showAngle_g.transform.position = new Vector3(_headPos.x, _headPos.y + 250, 0);

            angleInfo_t.text = string.Format("{0}%  {1}°", (int)(_force * 100), (int)_angle);

            ShowDirectionLine(GameModuleDataManager.Instance.CurrentGameModule().IsLeft(), _weaponPos, _angle, _force);
        }

        public void ShowBestAngle(float _angle)
        {
            bestDirection_T.rotation = Quaternion.Euler(new Vector3(0, 0, _angle));
        }

        /// <summary>
        /// On the right side the arrow is mirrored on X and the angle negated, so the same input
        /// angle points away from the player either way. Dot spacing grows with force as 50 ×
        /// force.
        /// </summary>
        private void ShowDirectionLine(bool _left, Vector3 _pos, float angle, float _force)
        {
            direction_T.gameObject.SetActive(true);
            if (_left)
            {
                direction_T.localScale = Vector3.one;
                direction_T.rotation = Quaternion.Euler(new Vector3(0, 0, angle));
            }
            else
            {
                direction_T.localScale = new Vector3(-1, 1, 1);
                direction_T.rotation = Quaternion.Euler(new Vector3(0, 0, -angle));
            }
            direction_T.position = _pos;
            bestDirection_T.position = _pos;
            directLayout_T.spacing = 50 * _force;
            // Dot i shows when force > i/6. For force 0.5, dots 0–2 (thresholds 0, 0.167, 0.333)
            // show, and dot 3 (threshold 0.5) stays hidden. At force 0 no dots show.
            for (int i = 0; i < 6; i++)
            {
                if (_force > i / 6f)
                {
                    directionItems[i].SetActive(true);
                }
                else
                {
                    directionItems[i].SetActive(false);
                }
            }
            // Only in PVE is the suggested-angle arrow shown. It turns to the match colour when
            // the current angle is within 0.3 of PVEGameModule.bestAngle.
            if (GameDataManager.Instance.curGameType == GameType.Game_PVE)
            {
                bestDirection_T.gameObject.SetActive(true);
                if (Mathf.Abs(angle - GameModuleSingleton<PVEGameModule>.Instance.bestAngle) < 0.3f)
                {
                    SetImagesColor(true);
                }
                else
                {
                    SetImagesColor(false);
                }
            }

        }

        /// <summary>
        /// Caches the last colour state so the six images are recoloured only when the state flips.
        /// Because it starts false, a first call with false changes nothing and the images keep
        /// their authored colour.
        /// </summary>
        bool directionIsright = false;
        private void SetImagesColor(bool _isright)
        {
            if (_isright == directionIsright)
            {
                return;
            }
            directionIsright = _isright;
            Color color;
            // Both colours use alpha 0.4; only the RGB differs between the match state and white.
            if (_isright)
            {
                color = new Color(0.28627452f, 0.7411765f, 0.011764706f, 0.4f);
            }
            else
            {
                color = new Color(1, 1, 1, 0.4f);
            }

            for (int i = 0; i < 6; i++)
            {
                direction_images[i].color = color;
            }
        }

        /// <summary>
        /// Hides the angle label, the aim arrow and the suggested-angle arrow together. SetMeter
        /// calls this before it shows a meter.
        /// </summary>
        public void HideAngle()
        {
            LogController.Log(this, "隐藏");
            showAngle_g.SetActive(false);
            direction_T.gameObject.SetActive(false);
            bestDirection_T.gameObject.SetActive(false);
        }

        /// <summary>
        /// Also hides the opponent-turn banner along with the weapon button and window.
        /// </summary>
        public void HideWeapon()
        {
            weaponBtn.gameObject.SetActive(false);
            weaponWindow_g.SetActive(false);
            ShowRound(false);
        }

        /// <summary>
        /// The button stays non-interactable after use until SetSkillBtnEnable(true) is called.
        /// </summary>
        void UseSkill()
        {
            GameModuleDataManager.Instance.CurrentGameModule().UseSkill();
            SetSkillBtnEnable(false);
        }

        public void ShowWeaponBtn(bool _active)
        {
            weaponBtn.gameObject.SetActive(_active);
        }

        public void ShowSkillBtn(bool _active)
        {
            skillBtn.gameObject.SetActive(_active);
        }

        public void SetSkillBtnEnable(bool _active)
        {
            skillBtn.interactable = _active;
        }

        /// <summary>
        /// Closes the weapon window, then loads the icon sprite asynchronously by the weapon's file
        /// name. The icon is swapped and resized to its native size only when the load callback
        /// runs.
        /// </summary>
        public void ChangeWeaponResult(int _weaponId)
        {
            weaponWindow_g.SetActive(false);
            string str = GameDataManager.Instance.weaponsDic[_weaponId].weapon_file;
            LogController.Log(this, "切换武器完成 " + _weaponId + str);
            ResourcesManager.Instance.LoadSpriteFromGameobject(string.Format("Prefabs/Sprite/weapon/Game/{0}", str), (sprite) =>
            {
                weaponIcon.sprite = sprite;
                weaponIcon.SetNativeSize();
            }, false, true);
        }

        /// <summary>
        /// The skill icon is set asynchronously. Until the callback fires, the button keeps its
        /// previous sprite.
        /// </summary>
        public void SetSkill(int _id)
        {
            string str = string.Format("Prefabs/Sprite/Skill/{0}", GameDataManager.Instance.skillDic[_id].skill_file);
            LogController.Log(this, "文件名 " + str);
            ResourcesManager.Instance.LoadSpriteFromGameobject(str, (sprite) =>
            {
                skillBtn.image.sprite = sprite;
            }, false, true);
        }

        /// <summary>
        /// The banner is shown only during the opponent's turn. On the player's own turn the text
        /// is still set, but the banner is hidden.
        /// </summary>
        public void SetRound(bool _isMine)
        {
            if (_isMine)
            {
                round_t.text = "你的回合";
                ShowRound(false);
            }
            else
            {
                round_t.text = "对方的回合";
                ShowRound(true);
            }
        }

        public void ShowRound(bool _active)
        {
            roundBack_g.SetActive(_active);
        }

        public void HideMeters()
        {
            for (int i = 0; i < 2; i++)
            {
                meterItems[i].SetEnable(false);
            }
        }

        /// <summary>
        /// Shows exactly one meter. For _index 1, meter 0 is disabled and meter 1 is enabled, then
        /// given that player's head image and value.
        /// </summary>
        public void SetMeter(int _index, int _meter)
        {
            HideAngle();
            if (_index == 0 || _index == 1)
            {
                for (int i = 0; i < 2; i++)
                {
                    if (i == _index)
                    {
                        meterItems[i].SetEnable(true);
                    }
                    else
                    {
                        meterItems[i].SetEnable(false);
                    }
                }
                meterItems[_index].SetHeadImage(GameModuleDataManager.Instance.allPersons[_index].userPersonId);
                meterItems[_index].SetMeter(_meter);
            }
            else
            {
                Debug.LogWarning("越界");
            }
        }

        /// <summary>
        /// Updates the value only and leaves visibility and head image as SetMeter left them.
        /// </summary>
        public void ChangeMeter(int _index, int _meter)
        {
            if (_index == 0 || _index == 1)
            {
                meterItems[_index].SetMeter(_meter);
            }
            else
            {
                Debug.LogWarning("越界");
            }
        }

        /// <summary>
        /// Resets the slot's HP to 1 through SetHp; _url is not read.
        /// </summary>
        public void SetHpItem(int _index, string _url)
        {
            if (_index == 0 || _index == 1)
            {
                hpItems[_index].SetHp(1);
            }
            else
            {
                Debug.LogWarning("越界");
            }
        }

        /// <summary>
        /// A zero damage value shows nothing. Otherwise any pending hide is cancelled, so repeated
        /// hits keep the number visible for one second after the latest hit.
        /// </summary>
        public void ShowLoseHp(Vector3 _pos, int _damage)
        {
            if (_damage == 0)
            {
                return;
            }
            CancelInvoke("HideLoseHp");
            damageBack_g.SetActive(true);
            damage_t.text = "-" + _damage;
            Invoke("HideLoseHp", 1f);
        }

        void HideLoseHp()
        {
            damageBack_g.SetActive(false);
        }

        /// <summary>
        /// Passes the value straight to the slot's SetHp.
        /// </summary>
        public void HpChange(int _index, float _value)
        {
            if (_index == 0 || _index == 1)
            {
                hpItems[_index].SetHp(_value);
            }
            else
            {
                Debug.LogWarning("越界");
            }
        }

        /// <summary>
        /// Wind sign decides label, mirroring and prefix: positive values get a "+", while zero and
        /// negatives use the other label and a mirrored arrow. The magnitude lights that many of
        /// the four bars, so −3 lights bars 0–2 and 6 lights all four.
        /// </summary>
        public void ShowCurPlayer(string _word,int _wind)
        {
            curPlayer_t.text = _word;
            if (_wind > 0)
            {
                wind_t.text = string.Format("+{0}", _wind);
                wind_direction_t.text = "顺风";
            }
            else
            {
                wind_t.text = string.Format("{0}", _wind);
                wind_direction_t.text = "逆风";
            }
            LogController.Log(this, "风力 "+_wind);
            wind_T.localScale = _wind>0?Vector3.one:new Vector3(-1,1,1);
            int w = _wind > 0 ? _wind : -_wind;
            for (int i = 0; i < 4; i++)
            {
                windObjs[i].SetActive(w > i);
            }
        }

        /// <summary>
        /// Once shown, the banner hides itself after three seconds. Later calls only log, whatever
        /// _active is.
        /// </summary>
        public void ShowLastShoot(bool _active)
        {
            if (showLast)
            {
                LogController.Log(this, "已经显示过最后一击了");
                return;
            }
            showLast = true;
            lastShot_g.SetActive(_active);
            Invoke("HideLastShoot", 3f);
            LogController.Log(this, "最后一击");
        }

        void HideLastShoot()
        {
            lastShot_g.SetActive(false);
        }

        /// <summary>
        /// Clears all five tip images, then lights the one whose fixed word matches exactly. A word
        /// that matches none leaves only the background visible. Each call restarts the one-second
        /// auto-hide.
        /// </summary>
        public void ShowTip(string _word)
        {
            LogController.Log(this, " 显示飘字                           "+_word);
            tipBack_g.SetActive(true);
            foreach (var item in tip_gs)
            {
                item.SetActive(false);
            }
            if (_word == "一击即中")
            {
                tip_gs[0].SetActive(true);
            }
            else if (_word == "爆头大师")
            {
                tip_gs[1].SetActive(true);
            }
            else if (_word == "助推器")
            {
                tip_gs[2].SetActive(true);
            }
            else if (_word == "绝地求生")
            {
                tip_gs[3].SetActive(true);
            }
            else if (_word == "蛇皮射击")
            {
                tip_gs[4].SetActive(true);
            }
            CancelInvoke("HideTip");
            Invoke("HideTip",1f);
        }

        void HideTip()
        {
            tipBack_g.SetActive(false);
        }

        /// <summary>
        /// Unregisters the handler added in Start.
        /// </summary>
        private void OnDestroy()
        {
            EventBus.Instance.UnRegister(EventID.CloseGameTime, CloseTime);
        }
    }
}
