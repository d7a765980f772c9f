/*
 * Tests the gold reward mode entered from the hall, where the shooter on the left fires at an
 * apple above the target on the right and has three attempts. Input is simulated by mouse drags
 * stepped one frame at a time, while hits, misses and rounds are also forced by calling the module
 * directly. Counters are read from the game panel and totals from the end panel. Running out of
 * attempts brings up a relive panel, and settling returns to the hall.
 */
using System;
using System.IO;
using Game.Core.GameData;
using Game.GameModule;
using Game.Module.Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Harness;

namespace Game.Tests
{
    public class RewardTests
    {
        static RewardGameModule M => RewardGameModule.Instance;
        /// <summary>
        /// Number label under a game panel element: "left" is the attempts left, "apple" and
        /// "diamondApple" the hit counts.
        /// </summary>
        static string Num(string path) => Find<Text>("RewardGamePanel/" + path + "/num").text;
        static string Txt(string path) => Find<Text>("RewardEndPanel/back/" + path).text;
        /// <summary>
        /// Finds a rig by object name: "left" is the shooter, "right" the target.
        /// </summary>
        static PlayerRigController P(string name) => Array.Find(UnityEngine.Object.FindObjectsOfType<PlayerRigController>(), p => p.name == name);

        static void Enter()
        {
            StartGame();
            Click("btnGold");
            // Steps 2.2 seconds so the figures and the apple are placed before any assert.
            Step(2.2f);
        }

        //同 player 的 drag：按下，拉到终点，松开
        static void Shoot(float x, float y)
        {
            // The drag endpoint sets the shot, so (107,236) hits the apple and (105,245) hits the
            // target's body in these tests.
            Input.SetMousePosition(new Vector3(400, 300));
            Input.PressMouse();
            Step(Frame);
            Input.SetMousePosition(new Vector3(x, y));
            Step(Frame);
            Input.ReleaseMouse();
        }

        static void UseAllAttempts()
        {
            // Three arrows leaving the scene use up all three attempts and bring up the relive
            // panel.
            M.ArrowOverTheScene();
            M.ArrowOverTheScene();
            M.ArrowOverTheScene();
            Step(0.5f);
        }

        [Fact]
        public void GoldButtonPlacesShooterTargetAppleAndThreeAttempts()
        {
            Enter();
            // Entering gold mode sets persona 4; back in the hall it is 1 again.
            Assert.Equal(4, GameDataManager.Instance.PersonaId);
            Assert.Equal(-10f, P("left").transform.position.x);
            Assert.Equal(10f, P("right").transform.position.x);
            Vector3 apple = GameObject.Find("apple(Clone)").transform.position;
            Assert.Equal(10f, apple.x);
            Assert.Equal(3.8f, apple.y, 3);
            Assert.Equal("3", Num("left"));
        }

        [Fact]
        public void HittingTheAppleCountsItMovesTheShooterWithEffectAndSound()
        {
            Enter();
            TextWriter stdout = Console.Out;
            StringWriter log = new StringWriter();
            // Sound playback is logged to standard output, so it is captured here and restored in
            // finally even if the wait fails.
            Console.SetOut(log);
            try
            {
                Shoot(107, 236);
                StepUntil(() => Num("apple") == "1", 8);
            }
            finally
            {
                Console.SetOut(stdout);
            }
            Assert.Contains("PlayOneShot apple", log.ToString());
            Assert.NotNull(GameObject.Find("explored_apple_red(Clone)"));
            // A hit moves the shooter to one of a fixed set of x positions and costs no attempt.
            Assert.Contains(P("left").transform.position.x, new[] { -5f, -15f, -22f, -30f, -38f });
            Assert.Equal("3", Num("left"));
        }

        [Fact]
        public void BodyHitDropsAppleKnocksTargetDownAndOutOfSceneUsesAttempts()
        {
            Enter();
            Shoot(105, 245);
            // A body hit costs an attempt and gives the apple a gravity scale of 1; the target's
            // animation starts later, and the apple's gravity is then reset to 0.
            StepUntil(() => Num("left") == "2", 8);
            Step(Frame);
            Assert.Equal(1f, GameObject.Find("apple(Clone)").GetComponent<Rigidbody2D>().gravityScale);
            Assert.Equal(AnimationType.Animation_None, P("right").CurAnimType);
            Step(2.6f);
            Assert.NotEqual(AnimationType.Animation_None, P("right").CurAnimType);
            Assert.Equal(0f, GameObject.Find("apple(Clone)").GetComponent<Rigidbody2D>().gravityScale);

            M.ArrowOverTheScene();
            Assert.Equal("1", Num("left"));
            //最后一击飞出场景直接结束：给复活，放弃就结算
            M.curGameState = GameState.Game_LastGame;
            M.ArrowOverTheScene();
            Step(0.5f);
            Click("RelivePanel/back/giveUp");
            StepUntil(() => Find("RewardEndPanel") != null);
            Assert.Equal(GameState.Game_End, M.curGameState);
        }

        [Fact]
        public void OutOfAttemptsReliveByAdThenSettleBackToHallAndTheNextMatchKeepsItsEdge()
        {
            Enter();
            // AttackApple followed by LookatAnother(false) counts a hit without a shot; a video
            // relive then grants one attempt, and the settled run shows 1 apple, 40 gold earned
            // out of 1040, and 10 diamonds.
            M.AttackApple();
            M.LookatAnother(false);
            Step(1.6f);
            UseAllAttempts();
            Click("RelivePanel/back/video");
            Step(1f);
            Assert.Equal("1", Num("left"));
            M.ArrowOverTheScene();
            StepUntil(() => Find("RewardEndPanel") != null);
            Assert.Equal("1", Txt("apple"));
            Assert.Equal("0", Txt("diamondApple"));
            Assert.Equal("+40 / 1040", Txt("gold"));
            Assert.Equal("10", Txt("diamond"));

            Click("RewardEndPanel/back/Main");
            StepUntil(() => Find("HallPanel") != null);
            Assert.Equal(1, GameDataManager.Instance.PersonaId);

            // 下一局对战用自己的场景边界：落在悬崖下的武器留在地上
            StepUntil(() => Find<Game.Module.Hall.HallPanel>("HallPanel").personId != 0);
            Click("btnPVE");
            StepUntil(() => PVEGameModule.Instance.round == 1);
            // A weapon dropped at x 55 and flown downward must still exist a second later.
            GameObject arrow = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/weapon/fu"), new Vector3(55, -5), Quaternion.identity);
            arrow.GetComponent<PlayerArrow>().StartFly(2, Vector3.up * -1, 0.5f, true, false);
            Step(1f);
            Assert.True(arrow != null);
        }

        [Fact]
        public void EveryFifthRoundIsADiamondAppleCountedApart()
        {
            Enter();
            // Four ToNextGame calls reach the fifth round, which holds a diamond apple and its
            // tip; a hit there adds to both counters, and the next round is a plain apple again.
            for (int i = 0; i < 4; i++)
            {
                Assert.Null(GameObject.Find("diamondapple(Clone)"));
                M.ToNextGame();
                Step(Frame);
            }
            Assert.NotNull(GameObject.Find("diamondapple(Clone)"));
            Assert.NotNull(Find("RewardGamePanel/diamondTip"));
            M.AttackApple();
            M.LookatAnother(false);
            Assert.Equal("1", Num("diamondApple"));
            Assert.Equal("1", Num("apple"));
            Assert.NotNull(GameObject.Find("explored_apple_purple(Clone)"));
            M.ToNextGame();
            Step(Frame);
            Assert.NotNull(GameObject.Find("apple(Clone)"));
            Assert.Null(GameObject.Find("diamondapple(Clone)"));
        }

        [Fact]
        public void TheWeaponSkillIsUsedOncePerShotAndARefusedCheckKeepsIt()
        {
            Enter();
            // The skill is refused to a non-attacker, granted once to the attacker, then refused
            // until ToNextGame starts the next shot.
            M.AttackUserId = 0;
            Assert.False(M.CanUseWeaponSkill());
            M.AttackUserId = GameDataManager.Instance.UserId;
            Assert.True(M.CanUseWeaponSkill());
            Assert.False(M.CanUseWeaponSkill());
            M.ToNextGame();
            Assert.True(M.CanUseWeaponSkill());
        }

        [Fact]
        public void GoldReliveIsOfferedOnceAndTheRunIsSettledOnce()
        {
            Enter();
            UseAllAttempts();
            // A gold relive grants one attempt; when it is spent the end panel comes straight up,
            // and further GameOver and ToNextGame calls add no second panel or game count.
            Click("RelivePanel/back/gold");
            Step(0.5f);
            Assert.Null(Find("RelivePanel"));
            Assert.Equal("1", Num("left"));
            M.ArrowOverTheScene();
            StepUntil(() => Find("RewardEndPanel") != null);
            Assert.Null(Find("RelivePanel"));
            M.GameOver(0);
            M.ToNextGame();
            Step(1f);
            Assert.Single(UnityEngine.Object.FindObjectsOfType<RewardEndPanel>());
            Assert.Equal(1, M.myResult.game_time);
        }
    }
}
