/*
 * A PlayerCamera subtype with no members; it uses the base behaviour unchanged.
 */
using UnityEngine;

namespace Oblerio
{
public class VivePlayerCamera : PlayerCamera {
}
}
