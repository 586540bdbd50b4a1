using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Oblerio
{
    /// <summary>
    /// Fires OnDestroyEvent once when OnDead is called, then drops every listener.
    /// </summary>
    public class OnDestroyObject : MonoBehaviour {

        public event Action<OnDestroyObject> OnDestroyEvent;

        public void OnDead()
        {
            if (OnDestroyEvent != null) OnDestroyEvent(this);
            OnDestroyEvent = null;
        }
    }
}
