/*
 * Base component with an empty Start that subclasses can override.
 */
using UnityEngine;

public  class ViveController : MonoBehaviour {
	protected virtual void Start () 
	{
	}
}
