/// <summary>
/// 面板接口
/// </summary>
public interface IPanel
{
    void ShowPanel();

    void HidePanel(bool destroyAfterAnimation = true);
}
