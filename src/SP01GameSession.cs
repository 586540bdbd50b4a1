/*
 * A concrete game session that uses the base GameSession behaviour unchanged.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Oblerio
{
    public class SP01GameSession : GameSession
    {
    }
}
