/*
 * On first access, builds a GameObject named after T, keeps it across scene loads and adds T to
 * it. A destroyed instance compares equal to null, so the next access rebuilds it.
 */
using UnityEngine;

/// <summary>
/// 挂在物体上的单例：第一次访问时创建物体，切换场景不销毁
/// </summary>
public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject(typeof(T).Name);
                DontDestroyOnLoad(go);
                instance = go.AddComponent<T>();
            }
            return instance;
        }
    }
}
