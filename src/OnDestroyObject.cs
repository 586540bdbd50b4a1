using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Oblerio
{
    /// <summary>
    /// Takes Unity's OnDestroy message and calls OnDead, for a subclass whose own member holds
    /// that name.
    /// </summary>
    public abstract class DeadOnDestroy : MonoBehaviour {

        void OnDestroy()
        {
            OnDead();
        }

        public abstract void OnDead();
    }

    /// <summary>
    /// Fires OnDestroy once when OnDead is called, then drops every listener. The target is
    /// dead when it is destroyed; a hidden (deactivated) target is not.
    /// </summary>
    public class DestroyTarget : DeadOnDestroy {

        public event Action<DestroyTarget> OnDestroy;

        public override void OnDead()
        {
            if (OnDestroy != null) OnDestroy(this);
            OnDestroy = null;
        }
    }
}
