/*
 * An empty component: its Start does nothing.
 */
using System.Net.Sockets;
using UnityEngine;

namespace Oblerio
{ 
	public class RaitingsApi : MonoBehaviour
	{
		void Start()
		{
		}
	}
}
