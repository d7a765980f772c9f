using Game.Core.XLua;

namespace Game.Module.Hall
{
    public class HallModule : ModuleSingleton<HallModule>
    {
        public int a;

        public void BtnBagClick()
        {
        }

        public void BtnSignInClick()
        {
        }

        public void BtnTaskClick()
        {
        }

        public void BtnRankClick()
        {
        }

        public void BtnSetClick()
        {
        }

        public void BtnPVEGameClick()
        {
        }

        public void ShowMatchPanel()
        {
        }

        public void PVP()
        {
        }

        public void GetVideoInfoResult(string _result)
        {
        }

        public void ChangePersonResult(string _result)
        {
        }
    }
}
