/*
 * Shows a room's collected/total count and flashes the panel on each pickup. Start subscribes to
 * the parent room, then waits until the room has a nonzero total before writing the text. A pickup
 * updates the text and, unless a flash is already running, shows PickColor for 0.17 seconds before
 * settling on CompleteColor or InitColor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Oblerio
{
    public class PointCounterCanvas : MonoBehaviour
    {
        public Color InitColor;
        public Color PickColor;
        public Color CompleteColor;

        private Text text;
        private Image image;
        private Coroutine coroutine;
        private IEnumerator Start()
        {
            var room = GetComponentInParent<CollectRoomBase>();

            text = GetComponentInChildren<Text>();
            image = GetComponentInChildren<Image>();

            room.OnPickuped += OnPickuped;

            image.color = InitColor;

            // Waits frame by frame because a room may set its total in its own Start; while the
            // total stays zero, the first text is not written here.
            while (room.PointCountTotal == 0)
                yield return null;

            update_text(room);

            yield return null;
        }

        private void OnDisable()
        {
            // A flash stopped by disabling never clears its own handle.
            coroutine = null;
        }

        private void OnPickuped(CollectRoomBase room)
        {
            update_text(room);

            if (coroutine == null)
                coroutine = StartCoroutine(update_color(room));
        }

        private void update_text(CollectRoomBase room)
        {
            text.text = room.PointCountCollected + "/" + room.PointCountTotal;
        }

        IEnumerator update_color(CollectRoomBase room)
        {
            image.color = PickColor;

            yield return new WaitForSeconds(0.17f);

            if (room.PointCountCollected == room.PointCountTotal)
                image.color = CompleteColor;
            else
                image.color = InitColor;

            coroutine = null;
        }
    }
}
