/*
 * A roaming enemy that shields other enemies from death and draws a line to each one. The first
 * ImmortalityEnemy to start sets a level-wide flag and links every eligible single enemy of other
 * kinds. Each later one links at most one other unclaimed ImmortalityEnemy. OnStart builds the
 * linked list and one line per link, and marks each linked enemy isDiePrevent. Every late tick the
 * lines are stretched to their enemies, and any linked enemy that starts dying is dragged toward
 * this one until it is back over solid ground.
 */
using UnityEngine;
using Holoville.HOTween;
using System.Linq;
using System.Collections.Generic;

public class ImmortalityEnemy : Enemy {
	public GameObject prefab;

	/// <summary>
	/// Pull speed in world units per second for dragged enemies; with a 0.02 s frame, an enemy
	/// moves 8 units closer.
	/// </summary>
	float SPEED_MAGNITE = 400;
	
	/// <summary>
	/// Set once another ImmortalityEnemy has claimed this one, so no second one can link to it.
	/// </summary>
	bool _isThisLock;
	Transform _impulse;
	List<Enemy> _enemes;
	/// <summary>
	/// Linked enemies that are trying to die, each with the position that the pull writes every
	/// frame.
	/// </summary>
	List<EnemyDetail> _enemesDie;
	List<Transform> _lines;
	private GameObject _lightNormal;
	private GameObject _lightLast;

	private sealed class EnemyDetail {
		public Enemy enemy;
		public Vector3 lastPosition;

		public EnemyDetail(Enemy enemy, Vector3 lastPosition) {
			this.enemy = enemy;
			this.lastPosition = lastPosition;
		}
	}
	
	protected override void OnAwake() {
		base.OnAwake();

		rigidbody.velocity = Enemy.DIAGONAL[Random.Range(0, Enemy.DIAGONAL.Length)] * speed;
		_speedRotateAnim = 1;
		
		//ROTATE
		_impulse = transform.FindChild("Impulse");
		// Two endless tweens on the Impulse child: one full turn every second, and a scale pulse
		// up to double size and back, taking 0.4 s each way.
		HOTween.To(_impulse, 1, new TweenParms()
		    .Loops(-1, LoopType.Restart)
		    .Ease(EaseType.Linear)
		    .Prop("localRotation", new Vector3(0,0,-360), true)
		    .AutoKill(true)
		    );
		HOTween.To(_impulse, 0.4f, new TweenParms()
		    .Loops(-1, LoopType.Yoyo)
		    .Ease(EaseType.EaseInOutSine)
		    .Prop("localScale", Vector3.one * 2)
		    .AutoKill(true)
		    );
		_lightNormal = _impulse.FindChild("Normal").gameObject;
		_lightLast = _impulse.FindChild("Last").gameObject;

		ChangeRotate();
	}

	protected override void OnStart() {
		base.OnStart();

		// Only the first ImmortalityEnemy to start finds the flag clear, so only it takes the
		// group of ordinary enemies.
		if (!Ref.Get<LevelManager>().isImmortalityEnemyUnitLock ) {
			//SELECT ENEMES
			Ref.Get<LevelManager>().isImmortalityEnemyUnitLock = true;			
			_enemes = Enemy.enemyInsts.Where(x => !(x is ImmortalityEnemy) 
			     && !(x is MetamorphEnemy) 
			     && !(x is TurtleEnemy)
			     && !(x is TreeEnemy)
			     && !(x is TreeGrowEnemy)
			     && !(x is CastleEnemy)
			     && !(x is Castle2Enemy)
			     && x.isEnemySingly
			     ).ToList();
		} else {
			// Later ImmortalityEnemy instances pick the first other single one that isn't yet
			// claimed and mark it, so each can be claimed only once; with none left, the list
			// stays empty.
			var otherImmorts = Enemy.enemyInsts.Where(x => x != this 
			                                  && x is ImmortalityEnemy
			                                  && x.isEnemySingly
			                                  )
				.OfType<ImmortalityEnemy>()
				.Where(x => !x._isThisLock);
			if (otherImmorts.Count() > 0) {
				var result = otherImmorts.First();
				result._isThisLock = true;
				_enemes = new List<Enemy>(new[]{result});
			} else {
				_enemes = new List<Enemy>();
			}
		}

		_enemesDie = new List<EnemyDetail>();
		_lines = new List<Transform>();
		// Lines are added in the same order as _enemes, so index i in both lists refers to the
		// same link.
		foreach (var item in _enemes) {
			var line = (Instantiate(prefab) as GameObject).transform;
			line.parent = transform;
			_lines.Add(line);
			item.isDiePrevent = true;
		}
	}

	protected override void OnPixel(GridLevel.GridPixel pixel) {		
		if (!pixel.isExists || pixel.isArmor) {			
			var result = TrySnapToNearPixel();
			if (result != SideBorder.NONE) {
				rigidbody.velocity = BounceVelocity(result, rigidbody.velocity); 
				ChangeRotate();
			} else {
				OnDie();
			}
		}
	}

	/// <summary>
	/// Places the line at start, sets its Y scale to distance / 40 (a distance of 120 gives 3) and
	/// rotates it along the start-to-end direction.
	/// </summary>
	void _ScaleLine(Transform tr, Vector3 start, Vector3 end) {
		tr.position = start;
		tr.localScale = new Vector3(1, (start - end).magnitude / 40, 1);
		tr.rotation = Quaternion.Euler(new Vector3(0,0,(start - end).Angle2D()));
	}

	void OnCollisionExit(Collision collision) {
		rigidbody.velocity = SnapSide8Velocity(rigidbody.velocity, speed); 
		ChangeRotate();
	}

	/// <summary>
	/// Depends on OnStart having already filled _enemes and _lines.
	/// </summary>
	protected override void OnLateTick() {
		for (int i = 0; i < _enemes.Count; i++) {
			// A destroyed enemy compares equal to null in Unity, so its line is destroyed once and
			// then the slot is nulled so later ticks skip it.
			if (_enemes[i] != null) {
				_ScaleLine(_lines[i], _impulse.position, _enemes[i].transform.position);
				// The Any check stops an enemy that is still trying to die from being tracked
				// twice.
				if (_enemes[i].isTryDie && !_enemesDie.Any(x => x.enemy == _enemes[i])) {
					_enemesDie.Add(new EnemyDetail(_enemes[i], _enemes[i].transform.position));
				}
			} else if (_lines[i] != null) {
				Destroy(_lines[i].gameObject);
				_lines[i] = null;
			}
		}

		for (int i = 0; i < _enemesDie.Count; i++) {
			var detail = _enemesDie[i];
			var tr = detail.enemy.transform;
			// The stored position is moved toward this enemy and written back, overriding whatever
			// motion the dragged enemy made itself.
			detail.lastPosition = detail.lastPosition + ((transform.position - tr.position)
				.normalized * (SPEED_MAGNITE * Time.deltaTime));
			tr.position = detail.lastPosition;
			var hitPixel = Ref.gridLevel.GetPixelByGlobal(tr.position);
			// Once the enemy lands on an existing, non-armored pixel, its death attempt is
			// cancelled; RemoveAt with i-- keeps the next entry from being skipped.
			if (hitPixel.isExists && !hitPixel.isArmor) {
				detail.enemy.isTryDie = false;
				_enemesDie.RemoveAt(i--);
			}
		}

		// The Normal light shows while this enemy is itself protected from dying, and the Last
		// light shows when it is not.
		_lightNormal.SetActive(isDiePrevent);
		_lightLast.SetActive(!isDiePrevent);
	}

	protected override void OnDie() {
		base.OnDie();
		// Only an unprotected death clears isDiePrevent on the linked enemies that still exist, so
		// they can die again.
		if (!isDiePrevent) {
			for (int i = 0; i < _enemes.Count; i++) {
				if (_enemes[i] != null) {
					_enemes[i].isDiePrevent = false;
				}
			}
		}
	}
}
