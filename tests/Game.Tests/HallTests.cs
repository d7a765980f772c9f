using System;
using System.IO;
using Game.Core;
using Game.Core.Const;
using Game.Core.GameData;
using Game.Core.Scene;
using Game.Module.Hall;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Harness;

namespace Game.Tests
{
    public class HallTests
    {
        static GameDataManager Data => GameDataManager.Instance;

        static string Txt(string path) => Find<Text>(path).text;

        static void Swipe(float dx)
        {
            // Presses and releases on the slide area with no frame stepped in between, moving the
            // mouse by dx between the two calls. The persona test reads the name right after each
            // swipe.
            EventTrigger area = Find<EventTrigger>("HallPanel/sldArea");
            Input.SetMousePosition(new Vector3(400, 300));
            area.OnPointerDown(new PointerEventData());
            Input.SetMousePosition(new Vector3(400 + dx, 300));
            area.OnPointerUp(new PointerEventData());
        }

        [Fact]
        public void StartShowsLoadingThenFillsTheHall()
        {
            Reset();
            PlayerPrefs.SetInt(AppConst.Key_noob, 1);
            new GameObject("GameMain").AddComponent<GameMain>();
            Step(Frame);
            Assert.NotNull(Find("ViewLayer/LoadingPanel"));
            // Waits for all five hall data loads and the hall panel, then 0.2 seconds more before
            // any label is read.
            StepUntil(() => HallModule.Instance.loadedDataCount == 5 && Find("HallPanel") != null);
            Step(0.2f);

            Assert.Null(Find("LoadingPanel"));
            Assert.Equal(SceneType.HallScene, AppSceneManager.Instance.CurrentSceneType);
            Assert.StartsWith("玩家", Txt("HallPanel/txtName"));
            Assert.Equal("head_1", Find<Image>("HallPanel/headImg").sprite.name);
            Assert.Equal("1000", Txt("txtGold"));
            Assert.Equal("10", Txt("txtDiamond"));
            Assert.Equal("等级:1", Txt("txtLv"));
            Assert.Equal("0/100", Txt("txtExp"));
            Assert.Equal(0f, Find<Slider>("slidExp").value);
            Assert.Equal("闪现", Txt("btnCurrentSkill/txtName"));
            Assert.Equal("红发", Txt("txtCurPersonName"));
            Assert.Null(Find("HallPanel/imgLock"));
            Assert.Equal("刀", Txt("imgMainWeapon/txtName"));
            Assert.Equal("炸弹", Txt("weaponPosA/imgWeapon/txtName"));
            Assert.Equal("箭", Txt("weaponPosB/imgWeapon/txtName"));
            Assert.NotNull(Find("btnSignIn/imgBadge"));
            Assert.Null(Find("btnTask/imgBadge"));
            Assert.NotNull(Find("btnSet/imgRed"));
            Assert.NotNull(Find("Hongfa"));

            // 任务完成且未领取时显示红点
            Data.allTaskInfoDic[1].finished_time = 1;
            Find<HallPanel>("HallPanel").SetTopInfo();
            Assert.NotNull(Find("btnTask/imgBadge"));
        }

        [Fact]
        public void NewUserGoesToTheTutorialOnce()
        {
            Reset();
            new GameObject("GameMain").AddComponent<GameMain>();
            // Without the tutorial key, a new user goes to the guide scene, and the key is
            // expected to be set afterwards.
            StepUntil(() => AppSceneManager.Instance.CurrentSceneType == SceneType.GuideScene);
            Assert.True(Data.IsNewUser);
            Assert.True(PlayerPrefs.HasKey(AppConst.Key_noob));
        }

        [Fact]
        public void PersonaSwitchWrapsIsStoredAndLocksUnowned()
        {
            StartGame();
            // From persona 1 the left button wraps to 4 (黑发). The name changes at once, while the
            // test waits for the stored PersonaId. A swipe of 70 moves by one persona, and swipes
            // of 30 either way move none.
            Click("btnLeftChange");
            Assert.Equal("黑发", Txt("txtCurPersonName"));
            StepUntil(() => Data.PersonaId == 4);
            Swipe(70);
            Assert.Equal("红发", Txt("txtCurPersonName"));
            StepUntil(() => Data.PersonaId == 1);
            Swipe(30);
            Swipe(-30);
            Assert.Equal("红发", Txt("txtCurPersonName"));
            Swipe(-70);
            StepUntil(() => Data.PersonaId == 4);
            // The right button goes from 4 around to 1 and then to 2 (蓝发), which the new user
            // doesn't own. The lock shows, the weapon slots hide, and neither match button leaves
            // the hall.
            Click("btnRightChange");
            StepUntil(() => Data.PersonaId == 1);
            Click("btnRightChange");
            StepUntil(() => Data.PersonaId == 2);

            Assert.Equal("蓝发", Txt("txtCurPersonName"));
            Assert.NotNull(Find("HallPanel/imgLock"));
            Assert.Null(Find("weaponPosA"));
            Assert.Null(Find("weaponPosB"));
            Assert.Null(Find("Hongfa"));
            Assert.NotNull(Find("Lanfa"));
            Click("btnPVE");
            Assert.Equal("人物未拥有,不能进行游戏", Txt("TipPanel/Text"));
            Click("btnPVP");
            Assert.Null(Find("MatchPanel"));
            Assert.Equal(SceneType.HallScene, AppSceneManager.Instance.CurrentSceneType);
        }

        [Fact]
        public void SideButtonsOpenAndClosePopups()
        {
            StartGame();
            // Each button opens its popup under ViewLayer, and the popup's btnClose shuts it.
            // Index 7 is weaponPosA, which sets weaponPos to 1. The loop ends on weaponPosB, which
            // leaves 2.
            string[,] pairs = { { "btnBag", "BagPanel" }, { "btnSignIn", "SignInPanel" }, { "btnTask", "TaskPanel" }, { "btnRank", "RankPanel" },
                { "btnCurrentSkill", "SkillPanel" }, { "btnSet", "SettingPanel" }, { "btnStore", "StorePanel" }, { "weaponPosA", "WeaponPanel" }, { "weaponPosB", "WeaponPanel" } };
            for (int i = 0; i < pairs.GetLength(0); i++)
            {
                Click(pairs[i, 0]);
                string popup = "ViewLayer/" + pairs[i, 1] + "";
                Assert.NotNull(Find(popup));
                Click(popup + "/btnClose");
                Assert.Null(Find(popup));
                if (i == 7)
                {
                    Assert.Equal(1, ChangeWeaponModule.Instance.weaponPos);
                }
            }
            Assert.Equal(2, ChangeWeaponModule.Instance.weaponPos);
            // Opening the settings is expected to clear its red dot and store the hallSetRed pref.
            Assert.Null(Find("btnSet/imgRed"));
            Assert.True(PlayerPrefs.HasKey("hallSetRed"));
        }

        [Fact]
        public void DiamondVideoAddsDiamonds()
        {
            StartGame();
            StepUntil(() => Find("btnVideo") != null);
            Click("btnVideo");
            // The video reward is expected to take diamonds from 10 to 15 and leave gold
            // unchanged.
            StepUntil(() => Txt("txtDiamond") == "15");
            Assert.Equal("1000", Txt("txtGold"));
            Assert.Equal(15, Data.Diamond);
        }

        [Fact]
        public void PromotionButtonsShowIconsAndOpen()
        {
            StartGame();
            foreach (string slot in new[] { "1", "2" })
            {
                Image icon = Find<Image>("btnHuTui_" + slot);
                StepUntil(() => icon.sprite != null);
                Sprite old = icon.sprite;
                // Console output is captured only around the click, which is expected to write the
                // open request for this slot. The finally block restores the console even if the
                // click throws.
                TextWriter stdout = Console.Out;
                StringWriter log = new StringWriter();
                Console.SetOut(log);
                try
                {
                    Click("btnHuTui_" + slot);
                }
                finally
                {
                    Console.SetOut(stdout);
                }
                Assert.Contains("open promoted app " + slot, log.ToString());
                StepUntil(() => icon.sprite != old);
                Assert.NotNull(Find("btnHuTui_" + slot));
            }
        }

        [Fact]
        public void CommentOkRewardsAndCancelZoomsOut()
        {
            StartGame();
            Click("btnSet");
            Click("btnComment");
            Click("CommentPanel/back/cancelBtn");
            Transform back = Find("CommentPanel/back").transform;
            // Cancel shrinks the panel's back before closing it, and 0.4 seconds later the panel
            // is expected to be gone.
            Assert.True(back.localScale.x < 1f);
            Step(0.4f);
            Assert.Null(Find("CommentPanel"));

            Click("btnComment");
            Click("okBtn");
            StepUntil(() => Find("CommentPanel") == null);
            // OK is expected to add 10 diamonds (10 to 20) and no gold.
            Assert.Equal(20, Data.Diamond);
            Assert.Equal(1000, Data.Gold);
        }

        [Fact]
        public void GoldGameKeepsPersonaAndTakesHeifa()
        {
            StartGame();
            Click("btnGold");
            Assert.Equal(GameType.Game_Reward, Data.curGameType);
            // The player's persona 1 is kept in RewardPersonaId, while PersonaId becomes 4, the id
            // that the persona test pairs with 黑发.
            Assert.Equal(1, Data.RewardPersonaId);
            Assert.Equal(4, Data.PersonaId);
            Assert.Equal(SceneType.RewardGameScene, AppSceneManager.Instance.CurrentSceneType);
        }

        [Fact]
        public void FailedRepliesChangeNothing()
        {
            StartGame();
            int loaded = HallModule.Instance.loadedDataCount;
            // Each handler gets its error reply directly, with no frame stepped. Persona,
            // diamonds, the load count and the three tasks are all expected to stay unchanged.
            HallModule.Instance.ChangePersonResult("{\"code\":1,\"msg\":\"unknown user\"}");
            HallModule.Instance.GetVideoInfoResult("error: connection refused");
            TaskModule.Instance.TaskResult("error: connection refused");
            Assert.Equal(1, Data.PersonaId);
            Assert.Equal(10, Data.Diamond);
            Assert.Equal(loaded, HallModule.Instance.loadedDataCount);
            Assert.Equal(3, Data.allTaskInfoDic.Count);
        }
    }
}
