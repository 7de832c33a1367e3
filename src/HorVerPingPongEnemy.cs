/*
 * Moves at a constant speed in the direction given to SetSide. On a missing or armored pixel it
 * bounces off the border that TrySnapToNearPixel reports, or dies if there is none. Each collision
 * exit re-snaps its velocity.
 */
using UnityEngine;

public class HorVerPingPongEnemy : Enemy {

	public void SetSide(Vector2 side) {		
		rigidbody.velocity = side.normalized * speed;
	}

	protected override void OnAwake() {
		base.OnAwake();
	}
	
	protected override void OnPixel(GridLevel.GridPixel pixel) {		
		if (!pixel.isExists || pixel.isArmor) {
			var result = TrySnapToNearPixel();
			if (result != SideBorder.NONE) {
				rigidbody.velocity = BounceVelocity(result, rigidbody.velocity); 
			} else {
				OnDie();
			}
		}
	}

	void OnCollisionExit(Collision collision) {
		rigidbody.velocity = SnapSide8Velocity(rigidbody.velocity, speed); 
	}

	protected override void OnTick() {		
	}
}
