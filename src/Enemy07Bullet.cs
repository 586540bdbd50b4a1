/*
 * Inherits all bullet behaviour from PhysicsBullet without adding any members.
 */
using UnityEngine;

namespace Oblerio {
	public class Enemy07Bullet : PhysicsBullet {
		
	}
}
