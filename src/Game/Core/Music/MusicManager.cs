/*
 * Plays one-shot sound effects loaded from Resources by path, using a single AudioSource created
 * on the first successful play on an object kept across scene loads.
 */
using LogFramework;
using UnityEngine;

namespace Game.Core.Music
{
    /// <summary>
    /// 音效播放
    /// </summary>
    public class MusicManager : Singleton<MusicManager>
    {
        private AudioSource fxSource;

        public void PlayFxSound(string path)
        {
            AudioClip clip = Resources.Load<AudioClip>(path);
            if (clip == null)
            {
                LogController.LogWorning(this, "音效不存在 " + path);
                return;
            }
            if (fxSource == null)
            {
                GameObject go = new GameObject("MusicManager");
                Object.DontDestroyOnLoad(go);
                fxSource = go.AddComponent<AudioSource>();
            }
            // PlayOneShot lets effects overlap on the one shared source.
            fxSource.PlayOneShot(clip);
        }
    }
}
