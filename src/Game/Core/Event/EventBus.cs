/*
 * Keeps one multicast delegate per EventID: Register and UnRegister combine and remove handlers,
 * and Post calls every handler for an id synchronously, passing an optional parameter object that
 * defaults to null.
 */
using System.Collections.Generic;

namespace Game.Core.Event
{
    public enum EventID
    {
        SceneExit,
        CloseGameTime
    }

    public class EventParameters
    {
    }

    public delegate void EventHandler(EventParameters param);

    /// <summary>
    /// 事件总线
    /// </summary>
    public class EventBus : Singleton<EventBus>
    {
        private readonly Dictionary<EventID, EventHandler> handlers = new Dictionary<EventID, EventHandler>();

        public void Register(EventID id, EventHandler handler)
        {
            EventHandler old;
            handlers.TryGetValue(id, out old);
            // For a new key, old stays null, and null plus a handler is just that handler;
            // registering the same handler twice makes it run twice per Post.
            handlers[id] = old + handler;
        }

        public void UnRegister(EventID id, EventHandler handler)
        {
            EventHandler old;
            if (handlers.TryGetValue(id, out old))
            {
                // Removing the last handler stores null, which Post then skips.
                handlers[id] = old - handler;
            }
        }

        public void Post(EventID id, EventParameters param = null)
        {
            EventHandler handler;
            if (handlers.TryGetValue(id, out handler) && handler != null)
            {
                handler(param);
            }
        }
    }
}
