/*
 * Runs HTTP POSTs and image downloads on one shared client with a 10-second timeout; each request
 * finishes on a worker thread and queues its completion step. Update runs on the main thread as a
 * MonoBehaviour and drains that queue, so form callbacks and all Unity object access happen there.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using LogFramework;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Core.Download
{
    /// <summary>
    /// Http 请求和图片下载；回调在主线程的 Update 里执行，失败时回调错误信息
    /// </summary>
    public class DownloadManager : MonoSingleton<DownloadManager>
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private readonly ConcurrentQueue<Action> callbacks = new ConcurrentQueue<Action>();

        public void HttpPost(string url, Dictionary<string, string> form, Action<string> callback)
        {
            LogController.Log(this, "POST " + url);
            client.PostAsync(url, new FormUrlEncodedContent(form)).ContinueWith(t =>
            {
                string result;
                try
                {
                    // The body is read whatever the HTTP status; any thrown error, including a
                    // timeout, becomes a string starting with "error: ", so callbacks must cope
                    // with a reply that is not JSON.
                    result = t.Result.Content.ReadAsStringAsync().Result;
                }
                catch (Exception e)
                {
                    result = "error: " + e.GetBaseException().Message;
                }
                callbacks.Enqueue(() => callback(result));
            });
        }

        public void DownloadImage(string url, GameObject go, Image image)
        {
            client.GetByteArrayAsync(url).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    callbacks.Enqueue(() => LogController.LogWorning(this, "图片下载失败 " + url));
                    return;
                }
                byte[] bytes = t.Result;
                callbacks.Enqueue(() =>
                {
                    // 物体已经销毁就不用设置了
                    if (go == null || image == null)
                    {
                        return;
                    }
                    // The 2x2 size is only a starting size; LoadImage resizes the texture to fit
                    // the decoded image.
                    Texture2D tex = new Texture2D(2, 2);
                    tex.LoadImage(bytes);
                    image.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                });
            });
        }

        void Update()
        {
            Action action;
            // Drains everything queued so far, including work that other threads enqueue while the
            // loop runs.
            while (callbacks.TryDequeue(out action))
            {
                action();
            }
        }
    }
}
