/*
 * An empty MonoBehaviour in the global namespace, with no members.
 */
using UnityEngine;

public class SENBDLMainCube : MonoBehaviour
{
}
