using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Oblerio
{
    /// <summary>
    /// Fires OnDestroy once when OnDead is called, then drops every listener. The target is
    /// dead when it leaves play: disabled, deactivated or destroyed.
    /// </summary>
    public class DestroyTarget : MonoBehaviour {

        public event Action<DestroyTarget> OnDestroy;

        public void OnDead()
        {
            if (OnDestroy != null) OnDestroy(this);
            OnDestroy = null;
        }

        void OnDisable()
        {
            OnDead();
        }
    }
}
