/*
 * Counts the DestroyTarget objects present at Start and logs progress as each one fires its
 * destroy event. It logs a win when the count of destroyed targets reaches the total. Targets that
 * appear after Start are neither counted nor subscribed.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Oblerio
{
    public class DestroyGameSession : GameSession
    {
        [HideInInspector]
        public int TargetCountTotal;
        [HideInInspector]
        public int TargetCountDestroyed;

        void Start()
        {
            var targets = Object.FindObjectsOfType<DestroyTarget>();
            TargetCountTotal = targets.Length;
            for (int i = 0; i < targets.Length; i++)
            {
                targets[i].OnDestroy += OnDestroyed;
            }
        }

        private void OnDestroyed(DestroyTarget target)
        {
            target.OnDestroy -= OnDestroyed;
            TargetCountDestroyed++;

            // The win test uses equality, so with no targets at Start no handler is subscribed and
            // nothing is ever logged.
            if (TargetCountDestroyed == TargetCountTotal) Debug.Log("WIN!!!");
            else Debug.Log(TargetCountDestroyed + "/" + TargetCountTotal);
        }
    }
}
