namespace Game.GameModule
{
    public class RewardGamePanel : GameHpPanel
    {
        public void SetLeftNum(int _num)
        {
        }

        public void SetAppleNum(int _num)
        {
        }

        public void SetDiamondAppleNum(int _num)
        {
        }

        public void ShowOneDiamondApple()
        {
        }
    }
}
