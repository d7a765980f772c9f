/*
 * Plays the tutorial that a device without the skip-tutorial pref enters at start, through its
 * four levels (guide_mu) and their steps (guide_num). The tip is read from the tip text while the
 * tip panel is active. Shots are made by pressing, dragging back and releasing the mouse.
 * StepRules calls the guide module's methods directly to check how the steps move.
 */
using Game.Core.Scene;
using Game.GameModule;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Harness;

namespace Game.Tests
{
    public class GuideTests
    {
        static GuideGameModule Guide => GuideGameModule.Instance;

        /// <summary>
        /// Tip is null while the tip panel is inactive, so a test can wait for a tip or check that
        /// none is shown.
        /// </summary>
        static string Tip => Find("GameGuidePanel/tip") == null ? null : Find<Text>("tip/Text").text;

        static void EnterGuide()
        {
            // 新设备：大厅收齐数据的那一帧就进引导，所以不等大厅
            Reset();
            new GameObject("GameMain").AddComponent<Game.Core.GameMain>();
            StepUntil(() => Tip != null);
        }

        // 等能瞄准后按住往后拉，拉的时候看一眼提示，松开后等武器落下、下一箭布置好
        static string Shoot()
        {
            Step(1f);
            Input.SetMousePosition(new Vector3(500, 300));
            Input.PressMouse();
            Step(0.1f);
            Input.SetMousePosition(new Vector3(300, 200));
            Step(0.1f);
            string aimTip = Tip;
            Input.ReleaseMouse();
            Step(6f);
            return aimTip;
        }

        [Fact]
        public void NewUserPlaysTheTutorialBackToTheHall()
        {
            EnterGuide();
            Assert.Equal(SceneType.GuideScene, AppSceneManager.Instance.CurrentSceneType);
            Assert.Equal("欢迎来到新手教学！", Tip);
            Assert.Equal(0, Guide.wind_type);
            // The skill button is expected from level 3 on, and the weapon button only at level 4.
            // Choosing a weapon there counts as a step, so guide_num reads 2.
            for (int mu = 1; mu <= 4; mu++)
            {
                Assert.Equal(mu >= 3, Find("GameGuidePanel/Guide/Skill") != null);
                Assert.Equal(mu >= 4, Find("GameGuidePanel/weaponBtn") != null);
                if (mu == 3)
                {
                    float x = Find("left").transform.position.x;
                    Click("Guide/Skill");
                    Step(0.5f);
                    Assert.NotEqual(x, Find("left").transform.position.x);
                }
                if (mu == 4)
                {
                    Click("weaponBtn");
                    Click("weaponGrid/item_0");
                    Assert.Equal(2, Guide.guide_num);
                }
                while (Guide.guide_num < 4)
                {
                    Click("tip/next");
                }
                Assert.Null(Find("tip/next"));
                // The loop shoots at most five times and stops as soon as the level changes.
                for (int i = 0; i < 5 && Guide.guide_mu == mu; i++)
                {
                    string aimTip = Shoot();
                    // Only the first level is expected to show a tip while aiming.
                    Assert.Equal(mu == 1 ? "松开手指，射出武器" : null, aimTip);
                }
                if (mu < 4)
                {
                    Assert.Equal(mu + 1, Guide.guide_mu);
                    // Wind starts at 0, and from level 2 on it is expected to lie between -4 and
                    // 4.
                    Assert.InRange(Guide.wind_type, -4, 4);
                }
            }
            StepUntil(() => Find("HallPanel") != null);
            Assert.Equal(SceneType.HallScene, AppSceneManager.Instance.CurrentSceneType);
        }

        [Fact]
        public void StepRules()
        {
            EnterGuide();
            // 提示按钮一步一步走，每关四步
            Click("tip/next");
            Assert.Equal("按住屏幕向后拉，瞄准对手", Tip);
            // Once the last step of level 1 is reached, ToNextStep moves to level 2, step 1.
            Guide.guide_num = 4;
            Guide.ToNextStep();
            Assert.Equal((2, 1), (Guide.guide_mu, Guide.guide_num));
            // 第一关之后瞄准不再提示第三步
            Guide.ShowStep1_3();
            Assert.Equal("有风了：顺风射得远，逆风射得近", Tip);
            Guide.HideTips();
            Assert.Null(Tip);
            // 武器飞出场景：重来这一箭，步骤不动
            Guide.ArrowOverTheScene();
            Assert.Equal((2, 1), (Guide.guide_mu, Guide.guide_num));
            // 换武器也算一步
            Guide.ChangeWeapon(5);
            Assert.Equal(2, Guide.guide_num);
        }
    }
}
