/*
 * Keeps its GameObject alive across scene loads.
 */
using UnityEngine;

namespace Oblerio
{
	public class ReconnectParams : MonoBehaviour
	{
		void Start()
		{
			DontDestroyOnLoad(gameObject);
		}
	}
}
