/*
 * Static publish/subscribe registry that maps event names to lists of handlers, each taking one
 * object argument. Subscribe creates the list on first use and ignores a handler that is already
 * in it. UnSubscribe removes a handler if it is present, and Trigger calls each handler with the
 * given object. The dictionary is static, so subscriptions outlive scene loads until they are
 * removed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Oblerio
{
    public class EventBus : MonoBehaviour {

        static Dictionary<String, List<Action<System.Object>>> subsctibtions = new Dictionary<string, List<Action<object>>>();

        void Awake()
        {
        }

        public static void Subscribe(String event_name, Action<System.Object> func)
        {
            List<Action<System.Object>> list;
            if (subsctibtions.ContainsKey(event_name))
            {
                list = subsctibtions[event_name];
            }
            else
            {
                subsctibtions.Add(event_name, list = new List<Action<object>>());
            }

            // Delegate equality is used here, so the same method on the same target is added only
            // once.
            if (!list.Contains(func))
            {
                list.Add(func);
            }
        }

        public static void UnSubscribe(String event_name, Action<System.Object> func)
        {
            if (!subsctibtions.ContainsKey(event_name))
            {
                return;
            }

            List<Action<System.Object>> list = subsctibtions[event_name];
            if (list.Contains(func))
            {
                list.Remove(func);
            }
        }

        public static void Trigger(String event_name, System.Object obj)
        {
            // Triggering a name with no subscribers does nothing.
            if (!subsctibtions.ContainsKey(event_name))
            {
                return;
            }

            List<Action<System.Object>> list = subsctibtions[event_name];
            // Iterates a copy, so a handler may subscribe or unsubscribe to this same event during
            // Trigger; the handlers subscribed when Trigger began all run.
            foreach (var action in list.ToArray())
            {
                action(obj);
            }
        }
    }
}
