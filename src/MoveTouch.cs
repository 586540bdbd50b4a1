using UnityEngine;

/// <summary>
/// Empty subclass of ViveController with no behaviour yet.
/// </summary>
public class MoveTouch : ViveController {

	// Update is called once per frame
	void Update () {

	}
}
