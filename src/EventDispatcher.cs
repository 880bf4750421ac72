/*
 * Defers work to Unity's main loop. Enqueue stores each item as an Action in a static queue.
 * Update runs early in the frame because of the execution order attribute, and it drains the whole
 * queue under the same lock, starting each item as a coroutine on this component. A plain Action
 * is wrapped in a one-step coroutine, so it runs during that Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MelreNix.Soundfield
{
    [DefaultExecutionOrder(-1000)]
    internal class EventDispatcher : MonoBehaviour
    {
        /// <summary>
        /// Static and locked on both sides, so Enqueue can be called from other threads while
        /// Update drains.
        /// </summary>
        private static readonly Queue<Action> executionQueue = new Queue<Action>();
        private static EventDispatcher        instance        = null;

        public static bool IsInitialized()
        {
            return instance != null;
        }

        public static EventDispatcher Instance()
        {
            return instance;
        }

        void Awake()
        {
            // Only the first dispatcher becomes the instance and survives scene loads; later ones
            // are not destroyed, but Instance() never returns them.
            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(this.gameObject);
            }
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        public void Update()
        {
            lock (executionQueue)
            {
                while (executionQueue.Count > 0)
                {
                    executionQueue.Dequeue().Invoke();
                }
            }
        }

        public void Enqueue(IEnumerator action)
        {
            lock (executionQueue)
            {
                executionQueue.Enqueue(() =>
               {
                   StartCoroutine(action);
               });
            }
        }

        public void Enqueue(Action action)
        {
            Enqueue(ActionCaller(action));
        }

        IEnumerator ActionCaller(Action a)
        {
            a();
            yield return null;
        }
    }
}
