using System.Linq;
using Game.Core.Download;
using Game.GameModule;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PveTests
    {
        static PVEGameModule Module => PVEGameModule.Instance;

        static void EnterPve()
        {
            Harness.StartGame();
            Harness.Click("btnPVE");
            Harness.StepUntil(() => Module.AttackUserId != 0 && Harness.Find("left/body bone/R Upper arm bone") != null);
            Harness.Step(1.2f);
        }

        [Fact]
        public void Debug()
        {
            EnterPve();
            Module.LoseHp(1000, 2);
            Module.GameOver(1);
            System.Console.WriteLine("DM " + DownloadManager.Instance.GetInstanceID());
            Harness.StepUntil(() => Harness.Find("winBack") != null, 5);
        }
    }
}
