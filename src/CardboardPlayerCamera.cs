/*
 * A PlayerCamera subtype with no members; it uses the base Start and input hooks.
 */
using UnityEngine;

namespace Oblerio
{
public class CardboardPlayerCamera : PlayerCamera {
}
}
