/*
 * Animation clip names, plus the switch states: Animation_None lets body parts fall under physics,
 * and the rest keep them kinematic.
 */
namespace Game.Module.Player
{
    public enum AnimationName
    {
        AnimName_Standby,
        AnimName_TakeOut,
        AnimName_Throw,
        AnimName_Survive,
        AnimName_StandUp,
        AnimName_LastShot,
        AnimName_Win
    }

    /// <summary>
    /// 动画和物理的切换状态
    /// </summary>
    public enum AnimationType
    {
        Animation_All,
        Animation_None,
        Animation_Rotate,
        Animation_Static
    }
}
