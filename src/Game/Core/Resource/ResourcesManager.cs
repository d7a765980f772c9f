/*
 * Loads assets from Resources synchronously and hands them to the callback before returning; the
 * isAsync and isCache flags do not change this.
 */
using System;
using LogFramework;
using UnityEngine;

namespace Game.Core.Resource
{
    /// <summary>
    /// 资源加载：同步加载，回调在返回前执行
    /// </summary>
    public class ResourcesManager : Singleton<ResourcesManager>
    {
        public void LoadAsset(string path, Action<GameObject> callback, bool isAsync = false, bool isCache = true)
        {
            GameObject go = Resources.Load<GameObject>(path);
            if (go == null)
            {
                LogController.LogError(this, "资源不存在 " + path);
                // A missing prefab is logged and the callback never runs, so any follow-up code
                // inside it is skipped.
                return;
            }
            callback(go);
        }

        public void LoadSpriteFromGameobject(string path, Action<Sprite> callback, bool isAsync = false, bool isCache = true)
        {
            Sprite sprite = Resources.Load<Sprite>(path);
            if (sprite == null)
            {
                LogController.LogWorning(this, "图片不存在 " + path);
            }
            // Unlike LoadAsset, this still calls the callback, with a null sprite.
            callback(sprite);
        }
    }
}
