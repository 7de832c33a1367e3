/*
 * An enemy that drifts along a random diagonal and bounces off missing or armoured pixels, dying
 * when no side to bounce from is found. It spawns random child objects until _countObject reaches
 * countMax, and each child receives SetMotherShip with this ship. ShipDie lowers the count so that
 * spawning resumes.
 */
using UnityEngine;

public class MotherShipEnemy : Enemy
{
  public GameObject[] objects;

  public bool isRotate;
  int _countObject;

  public int countMax = 8;
  float _timeSpawn = 0.5f;

  protected override void OnAwake()
  {
    base.OnAwake();
    rigidbody.velocity = DIAGONAL[Random.Range(0, DIAGONAL.Length)] * speed;
    // Randomly flips the sign of the inherited rotate.
    rotate *= Random.value > 0.5f ? 1 : -1;
    _speedRotateAnim = 1;
    if (isRotate)
    {
      ChangeRotate();
    }
  }

  protected override void OnTick()
  {
    // Only one spawn is pending at a time, so children appear at most once every _timeSpawn
    // seconds.
    if (_countObject < countMax && !IsInvoke(_Create))
    {
      Invoke(_Create, _timeSpawn);
    }
  }

  void _Create()
  {
    GameObject _prefab = objects[Random.Range(0, objects.Length)];
    GameObject _gm = (GameObject)GameObject.Instantiate(_prefab);
    Transform _t = _gm.transform;
    _t.parent = enemyContainer;
    _t.localPosition = transform.localPosition;
    _t.SendMessage("SetMotherShip", this);
    _countObject++;
  }

  public void ShipDie()
  {
    _countObject--;
  }

  protected override void OnPixel(GridLevel.GridPixel pixel)
  {
    if (!pixel.isExists || pixel.isArmor)
    {
      SideBorder _side = TrySnapToNearPixel();
      if (_side != SideBorder.NONE)
      {
        rigidbody.velocity = BounceVelocity(_side, rigidbody.velocity);
        if (isRotate)
        {
          ChangeRotate();
        }
      }
      else
      {
        OnDie();
      }
    }
  }

  protected override void OnDie()
  {
    base.OnDie();
  }

  void OnCollisionExit(Collision collision)
  {
    rigidbody.velocity = SnapSide8Velocity(rigidbody.velocity, speed);
  }
}
