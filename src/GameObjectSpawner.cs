/*
 * An empty MonoBehaviour type that adds no fields or behaviour of its own.
 */
using UnityEngine;

namespace Oblerio
{
	public class GameObjectSpawner : MonoBehaviour
	{
	}
}
