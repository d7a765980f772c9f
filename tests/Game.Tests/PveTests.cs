/*
 * Plays matches against the computer: each test starts the game, presses the hall's PVE button and
 * waits until the player can aim in round 1. Shots are mouse drags from a fixed point, stepped
 * frame by frame. Other tests call PVEGameModule methods such as LoseHp, WeaponExplode and
 * ChangeWeapon, or launch weapon prefabs by hand. The tests then check hit points, rounds, game
 * state and the panels shown.
 */
using System.Linq;
using Game.Core.Const;
using Game.Core.GameData;
using Game.GameModule;
using Game.Module.Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The match against the computer, entered from the hall's PVE button and played through the frame loop.
    /// </summary>
    public class PveTests
    {
        static PVEGameModule Module => PVEGameModule.Instance;
        static long Me => GameDataManager.Instance.UserId;
        static PlayerRigController Rig(string side) => Harness.Find(side).GetComponent<PlayerRigController>();
        static string Text(string path) => Harness.Find<Text>(path).text;

        static void EnterPve()
        {
            Harness.StartGame();
            Harness.Click("btnPVE");
            WaitTurn(1);
        }

        //等到第 n 回合，攻击方进入瞄准状态
        static void WaitTurn(int n)
        {
            // Waits up to 30 seconds for round n in a game that isn't over yet, then 1.2 seconds
            // more. The tests expect that to be enough for the attacker to be aiming.
            Harness.StepUntil(() => Module.round >= n && Module.curGameState != GameState.Game_End, 30);
            Harness.Step(1.2f);
        }

        static void Drag(float angle, float force, bool release = true)
        {
            Input.SetMousePosition(new Vector3(500, 300));
            Input.PressMouse();
            Harness.Step(0.1f);
            // The mouse is pulled back from (500, 300) against the aim by d, which is force times
            // MaxDragDistance. So angle 0 at force 1 moves it MaxDragDistance straight left, and
            // angle 90 moves it that far down in y.
            float r = angle * Mathf.Deg2Rad, d = force * AppConst.MaxDragDistance;
            Input.SetMousePosition(new Vector3(500 - d * Mathf.Cos(r), 300 - d * Mathf.Sin(r)));
            Harness.Step(0.1f);
            if (release)
            {
                Input.ReleaseMouse();
                Harness.Step(0.1f);
            }
        }

        [Fact]
        public void PveButtonStartsMyTurnFacingTheComputer()
        {
            EnterPve();
            PlayerRigController left = Rig("left"), right = Rig("right");
            // The sides mirror each other about x = 0. The left player's negated x and the right
            // player's x both lie in the start range, and the signs of their scales turn them to
            // face each other.
            Assert.InRange(-left.transform.position.x, AppConst.StartPosition_Min, AppConst.StartPosition_Max);
            Assert.InRange(right.transform.position.x, AppConst.StartPosition_Min, AppConst.StartPosition_Max);
            Assert.True(left.transform.localScale.x > 0 && right.transform.localScale.x < 0);
            Assert.Equal(Me, Module.AttackUserId);
            Assert.Equal(GameDataManager.Instance.UserName, Text("curPlayer/userId"));
            Assert.Equal("电脑", Text("hpItem_1/name"));
            // Wind is shown with a plus sign only when it is positive: 3 as "+3", -2 as "-2", 0 as
            // "0".
            Assert.Equal(Module.wind_type > 0 ? "+" + Module.wind_type : Module.wind_type.ToString(), Text("curPlayer/wind"));
            Assert.Equal((int)Module.PlayerDistance() + "m", Text("meter_1/meter"));
            Assert.Null(Harness.Find("roundBack"));
        }

        [Fact]
        public void DragAimsWithGuideAndTheBestShotHitsTheComputer()
        {
            EnterPve();
            Drag(Module.bestAngle, 1, false);
            Assert.Equal(string.Format("100%  {0}°", (int)Module.bestAngle), Text("showAngle/Text"));
            Assert.NotNull(Harness.Find("Direction/directionParent/Image (5)"));
            Assert.Equal(0.7411765f, Harness.Find<Image>("BestDirection/directionParent/Image (0)").color.g, 3);
            Input.ReleaseMouse();
            PlayerRigController right = Rig("right");
            Harness.StepUntil(() => right.myPlayerInfo.Hp < right.myPlayerInfo.MaxHp, 5);
            Assert.Null(Harness.Find("showAngle"));
            Assert.Contains(right.GetComponentsInChildren<PlayerRigidbodyItem>(), i => i.GetComponentInChildren<PlayerArrow>() != null);
            Assert.Equal(right.myPlayerInfo.Hp * 1f / right.myPlayerInfo.MaxHp, Harness.Find<Image>("hpItem_1/hp").fillAmount, 3);
        }

        [Fact]
        public void AMissStaysOnTheGroundTheComputerShootsBackAndOldArrowsAreCleaned()
        {
            EnterPve();
            // 电脑用刀：炸弹打中可能把人炸进陷阱，这一局就没有第三回合了
            Rig("right").SetWeapon(1);
            Drag(80, 0.3f);
            Harness.StepUntil(() => Module.round == 2, 10);
            // Exactly one arrow from round 1 is expected to still be lying in the scene.
            PlayerArrow miss = Object.FindObjectsOfType<PlayerArrow>().Single(a => a.myRound == 1);
            Assert.Equal(GameModuleDataManager.ComputerUserId, Module.AttackUserId);
            Assert.Equal("电脑", Text("curPlayer/userId"));
            Assert.Equal("对方的回合", Text("roundBack/round_t"));
            float best = Module.bestAngle;
            WaitTurn(3);
            Assert.Equal(Me, Module.AttackUserId);
            // 电脑满力度，从最佳角度加误差射击
            Assert.Equal(1, Module.ShowForce);
            // The computer's shot is expected to be at full force and within ComputerError of the
            // best angle read during its round.
            Assert.InRange(Module.ShowAngle, best - AppConst.ComputerError, best + AppConst.ComputerError);
            Assert.True(miss != null);
            Drag(80, 0.3f);
            Harness.StepUntil(() => Module.round == 4, 15);
            Harness.Step(0.1f);
            // By round 4 the round-1 arrow is expected to compare equal to null, meaning it has
            // been destroyed.
            Assert.True(miss == null);
        }

        [Fact]
        public void WeaponWindowSkillButtonAndSplitArrows()
        {
            EnterPve();
            Harness.Click("weaponBtn");
            Harness.Click("weaponGrid/item_0");
            // Grid item 0 sets weapon 3 on the first persona, shown with the zhadan sprite. The
            // skill then moves the left player and disables its own button.
            Assert.Equal(3, GameModuleDataManager.Instance.allPersons[0].useWeaponId);
            Assert.Equal("zhadan", Harness.Find<Image>("weaponBtn/Image").sprite.name);
            float x = Rig("left").transform.position.x;
            Harness.Click("Guide/Skill");
            Harness.Step(0.5f);
            Assert.NotEqual(x, Rig("left").transform.position.x);
            Assert.False(Harness.Find<Button>("Guide/Skill").interactable);

            Module.ChangeWeapon(2);
            Harness.Step(1f);
            Drag(Module.bestAngle, 1);
            Harness.Step(0.2f);
            // A second press and release while the weapon is flying is expected to split it into
            // three round-1 arrows. That leaves splitNum at 2 until the next round resets it to 0.
            Input.PressMouse();
            Input.ReleaseMouse();
            Harness.Step(0.1f);
            Assert.Equal(3, Object.FindObjectsOfType<PlayerArrow>().Count(a => a.myRound == 1));
            Assert.Equal(2, Module.splitNum);
            Harness.StepUntil(() => Module.round == 2, 10);
            Assert.Equal(0, Module.splitNum);
        }

        [Fact]
        public void LastShotThenTheWinIsPostedShownAndStored()
        {
            EnterPve();
            PlayerRigController right = Rig("right");
            // Taking all of the computer's hit points and then calling LookatAnother(true) is
            // expected to enter Game_LastGame. The player then gets round 2, while the computer
            // plays its lastshot animation.
            Module.LoseHp(right.myPlayerInfo.MaxHp);
            Module.LookatAnother(true);
            Assert.Equal(GameState.Game_LastGame, Module.curGameState);
            Assert.NotNull(Harness.Find("lastShoot"));
            WaitTurn(2);
            Assert.Equal(Me, Module.AttackUserId);
            Assert.Equal("lastshot", right.GetComponent<Animator>().currentStateName);
            Drag(Module.bestAngle, 1);
            Harness.StepUntil(() => Harness.Find("winBack/Main") != null, 10);
            Assert.True(Module.isWin);
            // The win screen is expected to show no winnum and to show the gold gained. The stored
            // gold equals the result's user_gold, which the hall shows after Main is pressed.
            Assert.Null(Harness.Find("winBack/winnum"));
            Assert.Equal("+" + Module.myResult.gain_gold, Text("winBack/goldBack/gold_t"));
            Assert.Equal(Module.myResult.user_gold, GameDataManager.Instance.Gold);
            Harness.Click("winBack/Main");
            Harness.StepUntil(() => Harness.Find<Text>("HallPanel/txtGold")?.text == Module.myResult.user_gold.ToString());
        }

        [Fact]
        public void PauseHoldsTheMatchAndQuickChat()
        {
            EnterPve();
            Harness.Click("chatBtn/chat");
            Harness.Click("dialogItem (1)");
            // Quick chat item 1 shows chatWords[1] as a toast. After 2.1 seconds, both the toast
            // and the chat panel are expected to be gone.
            Assert.Equal(AppConst.chatWords[1], Text("toastItem (0)/toastItem/words"));
            Harness.Step(2.1f);
            Assert.Null(Harness.Find("toastItem"));
            Assert.Null(Harness.Find("ChatPanel"));

            // 武器还在飞的时候暂停：武器、回合和电脑都停着，面板自己的动画照常
            Drag(80, 0.3f);
            Harness.Step(0.3f);
            Harness.Click("pauseBtn");
            Transform arrow = Module.curArrow.transform;
            Vector3 pos = arrow.position;
            Harness.Step(6f);
            Assert.Equal(pos, arrow.position);
            Assert.Equal(1, Module.round);
            Harness.Click("back/resume");
            Harness.Step(0.5f);
            Assert.Null(Harness.Find("PausePanel"));
            Assert.NotEqual(pos, arrow.position);
            Harness.StepUntil(() => Module.round == 2, 10);
        }

        [Fact]
        public void ABlastThrowsAPlayerAtTheCliffEdgeIntoTheTrap()
        {
            EnterPve();
            PlayerRigController right = Rig("right");
            // The computer is placed at the cliff edge, StartPosition_Max, and an explosion one
            // unit to its left is expected to throw it into the trap. That ends the game as a win
            // with tip 2 shown.
            right.transform.position = new Vector3(AppConst.StartPosition_Max, 0, 0);
            Module.WeaponExplode(right.transform.position + Vector3.left, 3);
            Harness.StepUntil(() => Module.curGameState == GameState.Game_End, 5);
            Assert.True(right.IsInTrap);
            Assert.True(Module.isWin);
            Assert.NotNull(Harness.Find("tipBack/tip (2)"));
        }

        [Fact]
        public void MapLayersFollowTheCamera()
        {
            EnterPve();
            Harness.Step(3f);
            float x = Camera.main.transform.position.x;
            // The background layers are expected at 0.5 and 0.9 of the camera's x, to one decimal
            // place; for example, camera x 10 gives 5 and 9.
            Assert.Equal(x * 0.5f, Harness.Find("Scene_0_1").transform.position.x, 1);
            Assert.Equal(x * 0.9f, Harness.Find("Scene_0_2").transform.position.x, 1);
        }

        [Fact]
        public void StickDamageByBodyPartWithFuryAndShield()
        {
            EnterPve();
            PlayerRigController right = Rig("right");
            PlayerInfo info = right.myPlayerInfo;
            right.ShieldSkill();
            // The shield is expected to absorb a 30-point loss in full and then be used up.
            Module.LoseHp(30, 2);
            Assert.Equal(info.MaxHp, info.Hp);
            Assert.False(right.isShield);
            Vector3 head = right.transform.Find("body bone/Head bone/head").position;
            GameObject arrow = Object.Instantiate(Resources.Load<GameObject>("Prefabs/weapon/fu"), head + Vector3.right, Quaternion.identity);
            arrow.GetComponent<PlayerArrow>().StartFly(2, Vector3.left, 0.5f, true, true);
            Harness.Step(0.2f);
            // The head hit is expected to cost (int)(40 * 0.8 * 1.5) = 48 hit points. It should
            // also count one head shot and leave the right player's body simulated by physics.
            Assert.Equal(info.MaxHp - (int)(40 * 0.8f * 1.5f), info.Hp);
            Assert.Equal(1, Module.headNum);
            Assert.True(Harness.Find("right/body bone").GetComponent<Rigidbody2D>().simulated);
        }

        [Fact]
        public void LaserHitsByBeamAndExplosiveByRadius()
        {
            EnterPve();
            PlayerInfo right = Rig("right").myPlayerInfo, left = Rig("left").myPlayerInfo;
            Vector3 head = Harness.Find("right/body bone/Head bone/head").transform.position;
            GameObject laser = Object.Instantiate(Resources.Load<GameObject>("Prefabs/weapon/jiguang"), head + new Vector3(-4, 8), Quaternion.identity);
            laser.GetComponent<PlayerArrow>().StartFly(4, Vector3.right, 0.5f, true, false);
            Harness.Step(1.3f);
            Assert.True(right.Hp < right.MaxHp);
            // 打中后轮到电脑，左边成了挨打的一方
            head = Harness.Find("left/body bone/Head bone/head").transform.position;
            // With the same second argument of 3, an explosion 4 units above the left head leaves
            // its hit points full, while one 2 units to its right lowers them.
            Module.WeaponExplode(head + Vector3.up * 4, 3);
            Assert.Equal(left.MaxHp, left.Hp);
            Module.WeaponExplode(head + Vector3.right * 2, 3);
            Assert.True(left.Hp < left.MaxHp);
        }
    }
}
