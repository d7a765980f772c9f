/*
 * Gives each battle module one static instance, created the first time it is asked for. It also
 * forwards Instantiate and Destroy to UnityEngine.Object, so subclasses can call them without the
 * Object prefix.
 */
using UnityEngine;

namespace Game.GameModule
{
    /// <summary>
    /// 比赛模块单例
    /// </summary>
    public abstract class GameModuleSingleton<T> : GameModuleBase where T : GameModuleSingleton<T>, new()
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                // The instance is created on first access and nothing here clears it, so its
                // fields carry over from one match to the next.
                if (instance == null)
                {
                    instance = new T();
                }
                return instance;
            }
        }

        protected static TObject Instantiate<TObject>(TObject original) where TObject : Object
        {
            return Object.Instantiate(original);
        }

        protected static TObject Instantiate<TObject>(TObject original, Vector3 position, Quaternion rotation) where TObject : Object
        {
            return Object.Instantiate(original, position, rotation);
        }

        protected static void Destroy(Object obj)
        {
            Object.Destroy(obj);
        }
    }
}
