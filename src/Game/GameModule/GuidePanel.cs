namespace Game.GameModule
{
    public class GuidePanel : GameHpPanel
    {
        public void ShowOneStep(int _mu, int _num)
        {
        }

        public void HideTips()
        {
        }
    }
}
