/*
 * Plain data for a team: a byte id, a display name and a color.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Oblerio
{
    public class Team
    {
        public byte ID;
        public string Name;
        public Color Color;
    }
}
