/// <summary>
/// 地图层：中间层跟随摄像机一半的位移，远景层 0.9
/// </summary>
public enum MapType
{
    MapMiddle,
    MapFar
}
