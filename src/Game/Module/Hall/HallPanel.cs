/*
 * Drives the hall (lobby) screen: it wires its buttons to handlers and shows the player's
 * currency, level, tasks, current skill, selected persona and that persona's weapons, all read
 * from GameDataManager. Start registers the click handlers, starts a repeating rewarded-video
 * check and loads up to two promotion buttons. Update waits until HallModule reports five loaded
 * data items, then calls SetValue once to fill the panel. Persona changes by arrow or swipe update
 * the personId field, post the choice to the server and redraw the persona and weapon views. Ad
 * rewards, task data and persona changes are sent by HTTP POST, and their replies go to HallModule
 * or TaskModule handlers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LogFramework;
using Game.Core.Scene;
using Game.Core.Const;
using Game.Core.PopupMessage;
using Game.Core.GameData;
using Game.Core.Download;
using welvabex;
using Game.Core.Resource;
using AssemblyCSharp;
using Game.Module.Setting;
using Game.Module.Loading;

namespace Game.Module.Hall
{
    /// <summary>
    /// 功能：大厅面板
    /// </summary>
    public class HallPanel : MonoBehaviour, IPanel
    {
        public Image imgMainWeapon;
        public Image imgCurPerson;
        public Button btnPVEGame;
        public Button btnPVPGame;
        public Button btnGoldGame;
        public Button btnBag;
        public Button btnSignIn;
        public Button btnCurrentSkill;
        public Button btnSet;
        public Button btnStore;
        public Button btnTask;
        public Button btnRank;
        public Button btnLeftChange;
        public Button btnRightChange;
        public Button weaponPosA;
        public Button weaponPosB;
        public Button btnVideo;
        public Button btnHuTui_1;
        public Button btnHuTui_2;
        public Text txtGold;
        public Text txtDiamond;
        public Text txtCurPersonName;
        public Text txtLv;
        public Text txtExp;
        public Slider slidExp;
        public Text txtName;
        public GameObject imgRed;
        public GameObject imgLock;
        public Image headImg;
        Sprite headSpr;
        /// <summary>
        /// Persona currently shown in the hall. The arrow and swipe handlers change it, and the
        /// PVE/PVP ownership checks and SendCurrentPersonInfo read it.
        /// </summary>
        public int personId;
        /// <summary>
        /// Starts true and is cleared after the first SetValue, so the one-time setup in Update
        /// runs once per panel instance.
        /// </summary>
        bool isSetInfo = true;

        /// <summary>
        /// Shared by GetWeaponImg and GetSkillImg: each writes its loaded sprite here and returns
        /// the field's value.
        /// </summary>
        Sprite weaponImg;
        /// <summary>
        /// Promotion data for slots "1" and "2" (indexes 0 and 1). It backs btnHuTui_1 and
        /// btnHuTui_2, and an entry is null when its fetch returned nothing usable.
        /// </summary>
        PromoteAppData[] premotes;
        /// <summary>
        /// Set only by the ad reward callback. CloseMovie reads it to decide whether the ad reward
        /// is claimed on the server.
        /// </summary>
        bool seeMovie;

        public void HidePanel(bool destroy = true)
        {
        }
        public void ShowPanel()
        {
        }

        // Use this for initialization
        void Start()
        {
            btnPVEGame.onClick.AddListener(BtnPVEGameClick);
            btnPVPGame.onClick.AddListener(BtnPVPGameClick);
            btnGoldGame.onClick.AddListener(BtnGoldGameClick);
            btnLeftChange.onClick.AddListener(BtnLeftChangePersonClick);
            btnRightChange.onClick.AddListener(BtnRightChangePersonClick);
            btnBag.onClick.AddListener(Singleton<HallModule>.Instance.BtnBagClick);
            btnSignIn.onClick.AddListener(Singleton<HallModule>.Instance.BtnSignInClick);
            btnTask.onClick.AddListener(Singleton<HallModule>.Instance.BtnTaskClick);
            btnRank.onClick.AddListener(Singleton<HallModule>.Instance.BtnRankClick);
            btnCurrentSkill.onClick.AddListener(Singleton<ChangeSkillModule>.Instance.CreatePanel);
            btnSet.onClick.AddListener(BtnSetClick);
            btnStore.onClick.AddListener(BtnStoreClick);
            btnVideo.onClick.AddListener(BtnVideoClick);
            btnHuTui_1.onClick.AddListener(BtnHuTuiClick);
            btnHuTui_2.onClick.AddListener(BtnHuTuiClick2);
            // Both promotion buttons and the video button start hidden; the loop below and
            // CheckVideo show them only when there is content.
            btnHuTui_1.gameObject.SetActive(false);
            btnHuTui_2.gameObject.SetActive(false);
            btnVideo.gameObject.SetActive(false);

            // CheckVideo first runs after 1 second and then every 2 seconds for the panel's
            // lifetime, so the video button follows ad availability.
            InvokeRepeating("CheckVideo", 1f, 2f);
            premotes = new PromoteAppData[2];
            for (int i = 0; i < 2; i++)
            {
                // Slots are numbered from 1, so i = 0 fetches "1" and i = 1 fetches "2". The
                // result is kept only if it is a PromoteAppData.
                IPromoteAppData t = LyGames.fetchPromotAppData((i + 1).ToString());
                premotes[i] = t as PromoteAppData;
                if (premotes[i] != null)
                {
                    string iconPath = premotes[i].getIconPath();
                    // A button is shown only when its slot has data and a non-empty icon path.
                    // Otherwise it keeps the hidden state set above.
                    if (!string.IsNullOrEmpty(iconPath))
                    {
                        if (i == 0)
                        {
                            MonoSingleton<DownloadManager>.Instance.DownloadImage(iconPath, btnHuTui_1.gameObject, btnHuTui_1.image);
                            btnHuTui_1.gameObject.SetActive(true);
                        }
                        else
                        {
                            MonoSingleton<DownloadManager>.Instance.DownloadImage(iconPath, btnHuTui_2.gameObject, btnHuTui_2.image);
                            btnHuTui_2.gameObject.SetActive(true);
                        }
                    }
                }
            }
        }

        void CheckVideo()
        {
            // Shows the button whenever an ad for this placement is ready and hides it otherwise,
            // so the button tracks availability on each 2-second poll.
            if (LyAds.isAdReady(AppConst.Ad_homeDiamond))
            {
                btnVideo.gameObject.SetActive(true);
            }
            else
            {
                btnVideo.gameObject.SetActive(false);
            }
        }

        void BtnVideoClick()
        {
            // Cleared before each ad so a reward from an earlier viewing does not count for this
            // one.
            seeMovie = false;
            OpenAdResultCallback cb = (isSuccess) =>
            {

            };
            OnAdRewardCallback reward = () =>
            {
                LyAnalytics.eventNum(AppConst.Um_homeDiamond);
                seeMovie = true;
            };
            OnAdCloseCallback close = () =>
            {
                // CloseMovie runs half a second after the ad closes, which gives the reward
                // callback time to set seeMovie if it fires close to the close.
                Invoke("CloseMovie", 0.5f);
            };
            LyAds.openAd(AppConst.Ad_homeDiamond, cb, reward, close);
        }
        /// <summary>
        /// Opens the first promotion, then fetches slot "1" again so the button shows the next
        /// promotion. The button stays hidden unless the new data has an icon path.
        /// </summary>
        void BtnHuTuiClick()
        {
            try
            {
                LyAnalytics.eventNum(AppConst.Um_cpht);
                // premotes[0] is used without a null check. Any exception from here on, including
                // one from a null entry, lands in the catch block, which hides the button.
                premotes[0].open();
                IPromoteAppData t = LyGames.fetchPromotAppData("1");
                premotes[0] = t as PromoteAppData;
                string iconPath = premotes[0].getIconPath();
                // Hidden first and shown again only after a new icon download starts, so the
                // button never shows the icon of the promotion that was just opened.
                btnHuTui_1.gameObject.SetActive(false);
                if (premotes[0] != null)
                {
                    if (!string.IsNullOrEmpty(iconPath))
                    {
                        MonoSingleton<DownloadManager>.Instance.DownloadImage(iconPath, btnHuTui_1.gameObject, btnHuTui_1.image);
                        btnHuTui_1.gameObject.SetActive(true);
                    }
                }
            }
            catch
            {
                btnHuTui_1.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// Same flow as BtnHuTuiClick for slot "2", but open is skipped when the stored entry is
        /// null, and the refetch result t is what decides whether the button returns.
        /// </summary>
        void BtnHuTuiClick2()
        {
            try
            {
                LogController.Log(this, "点击第二个按钮");
                LyAnalytics.eventNum(AppConst.Um_cpht);
                if (premotes[1] != null)
                {
                    premotes[1].open();
                }

                IPromoteAppData t = LyGames.fetchPromotAppData("2");
                premotes[1] = t as PromoteAppData;
                // getIconPath is called before the null check on t, so an empty fetch raises an
                // exception here and the catch block hides the button.
                string iconPath = premotes[1].getIconPath();
                btnHuTui_2.gameObject.SetActive(false);
                if (t != null)
                {
                    if (!string.IsNullOrEmpty(iconPath))
                    {
                        MonoSingleton<DownloadManager>.Instance.DownloadImage(iconPath, btnHuTui_2.gameObject, btnHuTui_2.image);
                        btnHuTui_2.gameObject.SetActive(true);
                    }
                }
            }
            catch
            {
                btnHuTui_2.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Claims the reward only if the ad's reward callback set seeMovie. It posts the user id
        /// with type "ad", and HallModule.GetVideoInfoResult handles the reply.
        /// </summary>
        void CloseMovie()
        {
            if (seeMovie)
            {
                LogController.Log(this, "看完视频");
                Dictionary<string, string> postDic = new Dictionary<string, string>();
                postDic.Add("user_id", Singleton<GameDataManager>.Instance.UserId + string.Empty);
                postDic.Add("type", "ad");
                MonoSingleton<DownloadManager>.Instance.HttpPost(string.Format("{0}{1}", AppConst.OfficalServerIP, AppConst.LookAds), postDic, Singleton<HallModule>.Instance.GetVideoInfoResult);
            }
            else
            {
                LogController.Log(this, "没看完视频");
            }
        }

        // Update is called once per frame
        void Update()
        {
            // The panel fills itself in once, on the first frame where HallModule.loadedDataCount
            // equals 5; isSetInfo keeps it from running again on later frames.
            if (Singleton<HallModule>.Instance.loadedDataCount == 5)
            {
                if (isSetInfo)
                {
                    // The loading screen is released first. A new user then enters the guide scene
                    // only if the Key_noob preference is absent, and the key is written before the
                    // scene switch so the guide does not start again on a later visit.
                    Singleton<LoadingModule>.Instance.CanDispear();
                    if (Singleton<GameDataManager>.Instance.IsNewUser)
                    {
                        if (!PlayerPrefs.HasKey(AppConst.Key_noob))
                        {
                            PlayerPrefs.SetInt(AppConst.Key_noob, 1);
                            AppSceneManager.Instance.EnterScene(SceneType.GuideScene, false);
                        }
                    }
                    // Runs even after a guide scene switch is requested, and isSetInfo is cleared
                    // right after, so this block does not repeat.
                    SetValue();
                    isSetInfo = false;
                }
            }
        }

        /// <summary>
        /// Refreshes only the head icon and name, which is the part of SetValue that a profile
        /// change affects.
        /// </summary>
        public void SetPanelSure()
        {
            Singleton<ResourcesManager>.Instance.LoadSpriteFromGameobject(string.Format("Prefabs/UI/Icon/{0}", Singleton<GameDataManager>.Instance.UserImage), (Sprite go) =>
            {
                headImg.sprite = go;
            });
            txtName.text = Singleton<GameDataManager>.Instance.UserName;
        }
        public void SetTopInfo()
        {
            txtGold.text = Singleton<GameDataManager>.Instance.Gold + string.Empty;
            txtDiamond.text = Singleton<GameDataManager>.Instance.Diamond + string.Empty;
            txtLv.text = "等级:" + Singleton<GameDataManager>.Instance.UserLevel;
            // Fraction of the level filled, done in float so it is not truncated to zero. For
            // example, NowExp 30 and UpgradeExp 120 give 0.25 and the text "30/120".
            slidExp.value = (float)Singleton<GameDataManager>.Instance.NowExp / (float)Singleton<GameDataManager>.Instance.UpgradeExp;
            txtExp.text = Singleton<GameDataManager>.Instance.NowExp + "/" + Singleton<GameDataManager>.Instance.UpgradeExp;
            bool isTaskFinished = false;
            // The task button's first child acts as a badge. It is shown when at least one task
            // has finished_time at or above All_time and is_received false, meaning a reward is
            // still waiting to be collected.
            foreach (var item in Singleton<GameDataManager>.Instance.allTaskInfoDic)
            {
                if (item.Value.finished_time >= item.Value.All_time)
                {
                    if (!item.Value.is_received)
                    {
                        isTaskFinished = true;
                    }
                }
            }
            if (isTaskFinished)
            {
                btnTask.transform.GetChild(0).gameObject.SetActive(true);
            }
            else
            {
                btnTask.transform.GetChild(0).gameObject.SetActive(false);
            }
            // The sign-in button's first child is lit whenever GameDataManager reports that
            // sign-in is available.
            if (Singleton<GameDataManager>.Instance.canSignIn)
            {
                btnSignIn.transform.GetChild(0).gameObject.SetActive(true);
            }
            else
            {
                btnSignIn.transform.GetChild(0).gameObject.SetActive(false);
            }

        }
        public void SetCurrentSkillInfo()
        {
            // Looks up the current SkillId in skillDic for both the icon and the name. The name
            // goes in the button's second child (index 1).
            btnCurrentSkill.GetComponent<Image>().sprite = GetSkillImg(Singleton<GameDataManager>.Instance.skillDic[Singleton<GameDataManager>.Instance.SkillId].skill_file); ;
            btnCurrentSkill.transform.GetChild(1).GetComponent<Text>().text = Singleton<GameDataManager>.Instance.skillDic[Singleton<GameDataManager>.Instance.SkillId].skill_name;

        }
        /// <summary>
        /// Full panel fill, called once from Update: head icon, top bar, skill, name, persona and
        /// weapons. It also copies PersonaId into personId so the arrow and swipe handlers start
        /// from the saved persona.
        /// </summary>
        public void SetValue()
        {
            Singleton<ResourcesManager>.Instance.LoadSpriteFromGameobject(string.Format("Prefabs/UI/Icon/{0}", Singleton<GameDataManager>.Instance.UserImage), (Sprite go) =>
            {
                headImg.sprite = go;
            });
            SetTopInfo();
            SetCurrentSkillInfo();
            txtName.text = Singleton<GameDataManager>.Instance.UserName;

            personId = Singleton<GameDataManager>.Instance.PersonaId;

            SetCurrentPersonInfo(Singleton<GameDataManager>.Instance.PersonaId);
            // The settings red dot shows until BtnSetClick has written the "hallSetRed" key. Only
            // the key's presence is checked, not its value.
            if (PlayerPrefs.HasKey("hallSetRed"))
            {
                imgRed.SetActive(false);
            }
            else
            {
                imgRed.SetActive(true);
            }
            SetWeaponInfo(Singleton<GameDataManager>.Instance.PersonaId);


            LogController.Log(this, "面板初始化完成", ColorType.Orange);
        }
        /// <summary>
        /// GetPersonImg removes every object tagged ShowPlayer before the next line instantiates
        /// the model for perId, so earlier display models are cleared before the new one is added.
        /// The lock overlay is shown only for personas the player does not own.
        /// </summary>
        public void SetCurrentPersonInfo(int perId)
        {
            imgMainWeapon.overrideSprite = GetWeaponImg(Singleton<GameDataManager>.Instance.personasDic[perId].main_weapon_id);

            imgCurPerson.overrideSprite = GetPersonImg(perId);
            GameObject.Instantiate(GetShowPlayer(perId));
            txtCurPersonName.text = Singleton<GameDataManager>.Instance.personasDic[perId].persona_name;
            if (Singleton<GameDataManager>.Instance.personasDic[perId].is_owned)
            {
                IsActiveLock(false);
            }
            else
            {
                IsActiveLock(true);
            }
        }


        string GetWeaponNameById(int id)
        {
            return Singleton<GameDataManager>.Instance.weaponsDic[id].weapon_name;
        }

        void BtnPosAClick()
        {
            Singleton<ChangeWeaponModule>.Instance.weaponPos = 1;
            Singleton<ChangeWeaponModule>.Instance.CreatePanel();
        }

        void BtnPosBClick()
        {
            Singleton<ChangeWeaponModule>.Instance.weaponPos = 2;
            Singleton<ChangeWeaponModule>.Instance.CreatePanel();
        }





        /// <summary>
        /// Besides returning the portrait sprite, this destroys all GameObjects tagged ShowPlayer.
        /// SetCurrentPersonInfo depends on that to swap the displayed model.
        /// </summary>
        Sprite GetPersonImg(int personId)
        {
            GameObject[] gos = GameObject.FindGameObjectsWithTag("ShowPlayer");
            foreach (var item in gos)
            {
                GameObject.Destroy(item);
            }
            // The sprite is loaded synchronously from Resources under PlayerIcon, using the
            // persona's persona_file as the name.
            return Resources.Load("Prefabs/UI/Icon/PlayerIcon/" + Singleton<GameDataManager>.Instance.personasDic[personId].persona_file, typeof(Sprite)) as Sprite;
        }

        GameObject GetShowPlayer(int personId)
        {
            return Resources.Load("Prefabs/UIPlayer/" + Singleton<GameDataManager>.Instance.personasDic[personId].persona_file, typeof(GameObject)) as GameObject;
        }

        /// <summary>
        /// Returns whatever weaponImg holds once the load call returns. The callback writes the
        /// field, so the returned sprite is the new one only if the callback has already run by
        /// then.
        /// </summary>
        Sprite GetWeaponImg(int weaponId)
        {
            Singleton<ResourcesManager>.Instance.LoadSpriteFromGameobject(string.Format("Prefabs/UI/Icon/HeadIcon/{0}", Singleton<GameDataManager>.Instance.weaponsDic[weaponId].weapon_file), (Sprite go) =>
            {
                weaponImg = go;
            });
            return weaponImg;
        }

        Sprite GetSkillImg(string path)
        {
            // The file name is the given path with "2" appended. For example, path "fire" loads
            // "Prefabs/UI/Icon/HeadIcon/fire2". The result goes through the same weaponImg field
            // as GetWeaponImg.
            Singleton<ResourcesManager>.Instance.LoadSpriteFromGameobject(string.Format("Prefabs/UI/Icon/HeadIcon/{0}2", path), (Sprite go) =>
            {
                weaponImg = go;
            });
            return weaponImg;
        }

        void BtnStoreClick()
        {
            Singleton<StoreModule>.Instance.CreatePanel();
        }

        public void IsActiveLock(bool isAct)
        {
            if (isAct)
            {
                imgLock.gameObject.SetActive(true);
            }
            else
            {
                imgLock.gameObject.SetActive(false);
            }
        }

        void BtnSetClick()
        {
            // Hides the red dot now and writes the "hallSetRed" key, so SetValue keeps the dot
            // hidden on later visits.
            imgRed.SetActive(false);
            PlayerPrefs.SetString("hallSetRed", "false");
            Singleton<HallModule>.Instance.BtnSetClick();
        }

        void BtnPVPGameClick()
        {
            // Matching is allowed only with an owned persona. Otherwise a short tip is shown and
            // nothing else happens.
            if (Singleton<GameDataManager>.Instance.personasDic[personId].is_owned)
            {
                LyAnalytics.eventNum(AppConst.Um_PVP);
                // The match panel is shown before HallModule.PVP starts matching.
                Singleton<HallModule>.Instance.ShowMatchPanel();
                Singleton<HallModule>.Instance.PVP();
            }
            else
            {
                LogController.Log(this, personId + "号人物未拥有,不能进行游戏");
                Singleton<PopupMessageManager>.Instance.ShowTip("人物未拥有,不能进行游戏", TipPosition.Middle, 0.5f);
            }

        }
        void BtnPVEGameClick()
        {
            if (Singleton<GameDataManager>.Instance.personasDic[personId].is_owned)
            {
                LyAnalytics.eventNum(AppConst.Um_PVE);
                Singleton<HallModule>.Instance.BtnPVEGameClick();
            }
            else
            {
                LogController.Log(this, personId + "号人物未拥有,不能进行游戏");
                Singleton<PopupMessageManager>.Instance.ShowTip("人物未拥有,不能进行游戏", TipPosition.Middle, 0.5f);
            }
        }

        void BtnGoldGameClick()
        {
            LyAnalytics.eventNum(AppConst.Um_Reward);
            Singleton<GameDataManager>.Instance.SetGameType(GameType.Game_Reward);
            // The player's own persona is saved in RewardPersonaId, and PersonaId is set to 4
            // before entering the reward scene.
            Singleton<GameDataManager>.Instance.RewardPersonaId = Singleton<GameDataManager>.Instance.PersonaId;
            Singleton<GameDataManager>.Instance.PersonaId = 4;
            AppSceneManager.Instance.EnterScene(SceneType.RewardGameScene, false);
        }

        /// <summary>
        /// Posts the user id to the task-info endpoint. TaskModule.TaskResult handles the reply.
        /// </summary>
        public void GetTaskInfo()
        {
            Dictionary<string, string> postDic = new Dictionary<string, string>();
            postDic.Add("user_id", Singleton<GameDataManager>.Instance.UserId + string.Empty);
            MonoSingleton<DownloadManager>.Instance.HttpPost(string.Format("{0}{1}", AppConst.OfficalServerIP, AppConst.Url_getTaskInfo), postDic, Singleton<TaskModule>.Instance.TaskResult);
        }
        /// <summary>
        /// Sends the personId field, so callers must update personId before calling.
        /// HallModule.ChangePersonResult handles the reply.
        /// </summary>
        public void SendCurrentPersonInfo()
        {
            Dictionary<string, string> postDic = new Dictionary<string, string>();
            postDic.Add("user_id", Singleton<GameDataManager>.Instance.UserId + string.Empty);
            postDic.Add("persona_id", personId + string.Empty);
            MonoSingleton<DownloadManager>.Instance.HttpPost(string.Format("{0}{1}", AppConst.OfficalServerIP, AppConst.Url_changeUserPersona), postDic, Singleton<HallModule>.Instance.ChangePersonResult);
        }
        void BtnLeftChangePersonClick()
        {
            // Wraps across the range 1 to personasDic.Count, so persona ids must run without gaps
            // from 1. With 4 personas, going left from 1 gives 0, which wraps to 4.
            personId--;
            if (personId < 1)
            {
                personId = Singleton<GameDataManager>.Instance.personasDic.Count;
            }
            // The server is told first, then the portrait, model and weapon slots are redrawn for
            // the new id.
            SendCurrentPersonInfo();
            SetCurrentPersonInfo(personId);
            SetWeaponInfo(personId);
        }
        void BtnRightChangePersonClick()
        {
            personId++;
            // Going right from the last id wraps to 1. With 4 personas, 4 + 1 = 5 is more than 4,
            // so personId becomes 1.
            if (personId > Singleton<GameDataManager>.Instance.personasDic.Count)
            {
                personId = 1;
            }
            SendCurrentPersonInfo();
            SetCurrentPersonInfo(personId);
            SetWeaponInfo(personId);
        }
        public void SetWeaponInfo(int personId)
        {
            // The main weapon's sprite, tooltip target and name (second child, index 1) always
            // come from the persona's main_weapon_id.
            imgMainWeapon.GetComponent<Image>().sprite = GetWeaponImg(Singleton<GameDataManager>.Instance.personasDic[personId].main_weapon_id);
            imgMainWeapon.GetComponent<WeaponTipsCol>().bagId = Singleton<GameDataManager>.Instance.personasDic[personId].main_weapon_id;
            imgMainWeapon.GetComponent<WeaponTipsCol>().tipType = TipType.weapon;
            imgMainWeapon.transform.GetChild(1).GetComponent<Text>().text = GetWeaponNameById(Singleton<GameDataManager>.Instance.personasDic[personId].main_weapon_id);

            // The two extra weapon slots appear only for owned personas. For each slot, an id of 0
            // means empty, and its three children are hidden.
            if (Singleton<GameDataManager>.Instance.personasDic[personId].is_owned)
            {
                weaponPosA.transform.gameObject.SetActive(true);
                weaponPosB.transform.gameObject.SetActive(true);

                if (Singleton<GameDataManager>.Instance.personasDic[personId].other_weapon_a_id != 0)
                {
                    weaponPosA.transform.GetChild(0).gameObject.SetActive(true);
                    weaponPosA.transform.GetChild(1).gameObject.SetActive(true);
                    weaponPosA.transform.GetChild(2).gameObject.SetActive(true);
                    weaponPosA.transform.GetChild(1).GetComponent<Image>().sprite = GetWeaponImg(Singleton<GameDataManager>.Instance.personasDic[personId].other_weapon_a_id);
                    weaponPosA.transform.GetChild(1).GetChild(1).GetComponent<Text>().text = GetWeaponNameById(Singleton<GameDataManager>.Instance.personasDic[personId].other_weapon_a_id);
                    weaponPosA.GetComponent<WeaponTipsCol>().bagId = Singleton<GameDataManager>.Instance.personasDic[personId].other_weapon_a_id;
                    weaponPosA.GetComponent<WeaponTipsCol>().tipType = TipType.weapon;
                }
                else
                {
                    weaponPosA.transform.GetChild(0).gameObject.SetActive(false);
                    weaponPosA.transform.GetChild(1).gameObject.SetActive(false);
                    weaponPosA.transform.GetChild(2).gameObject.SetActive(false);
                }

                if (Singleton<GameDataManager>.Instance.personasDic[personId].other_weapon_b_id != 0)
                {
                    weaponPosB.transform.GetChild(0).gameObject.SetActive(true);
                    weaponPosB.transform.GetChild(1).gameObject.SetActive(true);
                    weaponPosB.transform.GetChild(2).gameObject.SetActive(true);
                    weaponPosB.transform.GetChild(1).GetComponent<Image>().sprite = GetWeaponImg(Singleton<GameDataManager>.Instance.personasDic[personId].other_weapon_b_id);
                    weaponPosB.transform.GetChild(1).GetChild(1).GetComponent<Text>().text = GetWeaponNameById(Singleton<GameDataManager>.Instance.personasDic[personId].other_weapon_b_id);
                    weaponPosB.GetComponent<WeaponTipsCol>().bagId = Singleton<GameDataManager>.Instance.personasDic[personId].other_weapon_b_id;
                    weaponPosB.GetComponent<WeaponTipsCol>().tipType = TipType.weapon;
                }
                else
                {
                    weaponPosB.transform.GetChild(0).gameObject.SetActive(false);
                    weaponPosB.transform.GetChild(1).gameObject.SetActive(false);
                    weaponPosB.transform.GetChild(2).gameObject.SetActive(false);
                }
            }
            else
            {
                weaponPosA.transform.gameObject.SetActive(false);
                weaponPosB.transform.gameObject.SetActive(false);
            }

            // Removing the handlers before adding them keeps exactly one listener per slot, even
            // though this method runs on every persona change.
            weaponPosA.onClick.RemoveListener(BtnPosAClick);
            weaponPosB.onClick.RemoveListener(BtnPosBClick);
            weaponPosA.onClick.AddListener(BtnPosAClick);
            weaponPosB.onClick.AddListener(BtnPosBClick);
        }
        //手机触控屏滑动切换角色
        float V2_x;
        /// <summary>
        /// Wired as the press event for swipe switching. It records the pointer's x position where
        /// the drag starts.
        /// </summary>
        public void BtnSldDownEvent()
        {
            V2_x = Input.mousePosition.x;
        }
        public void BtnSldUpEvent()
        {
            // A horizontal move of more than 60 pixels in either direction switches persona. For
            // example, a press at x 100 and release at x 180 (+80) moves right, a release at x 20
            // (−80) moves left, and a release at x 130 (+30) does nothing.
            if (Input.mousePosition.x - V2_x > 60)
            {
                BtnRightChangePersonClick();
            }
            else if (Input.mousePosition.x - V2_x < -60)
            {
                BtnLeftChangePersonClick();
            }
        }

        void CloseServerRepair()
        {
        }

        public void DebugTest()
        {
           
            LogController.Log(this, "测试日志");
        }
    }
}
