/*
 * An empty MonoBehaviour that declares no fields or methods.
 */
using UnityEngine;

namespace Oblerio
{
	public class Room : MonoBehaviour
	{
	}
}
