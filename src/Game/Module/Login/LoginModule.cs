namespace Game.Module.Login
{
    public class LoginModule : Singleton<LoginModule>
    {
        public string ServerIPFromHttp;
    }
}
