/*
 * Opens a door when the parent collect room completes and lowers it again when the player enters
 * its trigger. Opening records the current height as the closed level and raises the door by
 * OpenLevel at OpenSpeed per second of game time. The open coroutine steps the door each frame
 * toward a level in the given direction.
 */
using System.Collections;
using UnityEngine;

namespace Oblerio
{
    public class DoorController : MonoBehaviour
    {
        public Transform DoorObject;
        public float OpenLevel = 4;
        public float OpenSpeed = 1;

        private float close_level;
        private float open_level;

        void Start()
        {
            var room = GetComponentInParent<CollectRoomBase>();
            room.OnComplete += OnComplete;
        }

        private void OnComplete(CollectRoomBase room)
        {
            close_level = DoorObject.transform.position.y;
            // e.g. a door at y 2 with OpenLevel 4 opens to y 6.
            open_level = close_level + OpenLevel;

            StartCoroutine(open(open_level, 1));
        }

        IEnumerator open(float level, float direction)
        {
            float from = DoorObject.transform.position.y;
            float to = level;

            // Moves until the target is passed, so it may overshoot by one frame's step. Entering
            // the trigger stops the opening first, so only one runs at a time.
            while ((direction > 0 && DoorObject.transform.position.y < to) || (direction < 0 && DoorObject.transform.position.y > to))
            {
                var pos = DoorObject.transform.position;
                pos.y += GameTime.Delta * OpenSpeed * direction;
                DoorObject.transform.position = pos;
                yield return null;
            }
        }

        void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("Player")) return;

            StopAllCoroutines();
            // Direction -1 moves the door down until its y is at or below the closed level.
            StartCoroutine(open(close_level, -1));
        }
    }
}
