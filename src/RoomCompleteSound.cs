/*
 * Plays a sound at this object's position when the parent collect room completes.
 */
using UnityEngine;

namespace Oblerio
{
    public class RoomCompleteSound : MonoBehaviour
    {
        public string SoundName;

        void Start()
        {
            var room = GetComponentInParent<CollectRoomBase>();
            room.OnComplete += OnComplete;
        }

        private void OnComplete(CollectRoomBase room)
        {
            SoundManager.Play(SoundName, transform.position);
        }
    }
}
