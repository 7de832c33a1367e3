/*
 * A hidden enemy that stands in for a random unit prefab: it spawns one at its own position, tints
 * all its sprites black, then follows it. After a zone cut, the first tick on which it sits over
 * an existing, non-armoured pixel plays a scale pop and swaps in a new random unit at the pop's
 * peak. If the current unit is gone, this enemy dies.
 */
using UnityEngine;
using Holoville.HOTween;

public class MetamorphEnemy : Enemy
{
    public GameObject[] units;
    tk2dSprite _sprite;

    Transform _target;

    protected override void OnAwake()
    {
        base.OnAwake();
        _sprite = GetComponent<tk2dSprite>();

        Ref.level.event_CutZone += level_event_CutZone;

        // Starts invisible; the pop in _CreateUnit is the only thing that scales it up.
        _sprite.scale = Vector3.zero;
    }

    protected override void OnStart()
    {
        base.OnStart();
        _CreateUnitNow();
    }

    bool _isCreate;
    void level_event_CutZone(int fingerId)
    {
        _isCreate = true;
    }

    bool _isCreateNow;
    void _CreateUnit()
    {
        float _time = 0.3f;

        _sprite.scale = Vector3.zero;
        HOTween.Kill(_sprite);
        // Two yoyo loops of 0.3 seconds scale the sprite from 0 to 1 and back to 0, and the swap
        // is scheduled at 0.3 seconds, the peak.
        HOTween.To(_sprite, _time, new TweenParms().AutoKill(true).Loops(2, LoopType.Yoyo).Prop("scale", Vector3.one));
        // While this is set, OnTick holds the unit at this position until the swap runs.
        _isCreateNow = true;
        // Any pending swap is cancelled first so only one is queued.
        if (IsInvoke(_CreateUnitNow)) CancelInvoke(_CreateUnitNow);
        Invoke(_CreateUnitNow, _time);
    }

    void _CreateUnitNow()
    {
        _isCreateNow = false;
        if (_target != null)
        {
            Destroy(_target.gameObject);
        }

        GameObject _prefab = units[Random.Range(0, units.Length)];
        GameObject _gm = (GameObject)GameObject.Instantiate(_prefab);
        Transform _t = _gm.transform;
        _t.parent = enemyContainer;
        _t.localRotation = Quaternion.identity;
        _t.localPosition = transform.localPosition;
        Enemy _enemy = _gm.GetComponent<Enemy>();
        if (_enemy != null)
        {
            _enemy.isEnemySingly = false;
        }
        tk2dSprite[] _sprites = _t.GetComponentsInChildren<tk2dSprite>();
        foreach (tk2dSprite _ts in _sprites)
        {
            _ts.color = Color.black;
        }
        _target = _t;
    }

    protected override void OnTick()
    {
        if (_target != null)
        {
            // During a swap the unit is pinned here; otherwise this object follows the unit.
            if (_isCreateNow)
            {
                _target.localPosition = transform.localPosition;
            }
            else
            {
                transform.localPosition = _target.localPosition;
            }
        }
        else
        {
            OnDie();
            return;
        }

        if (_isCreate)
        {
            GridLevel.GridPixel _pixel = Ref.gridLevel.GetPixelByGlobal(transform.position.To2());
            if (_pixel.isExists && !_pixel.isArmor)
            {
                _CreateUnit();
                // The flag clears only once a swap starts. A cut made while over a missing or
                // armoured pixel therefore waits until the enemy reaches a valid one.
                _isCreate = false;
            }
        }
    }

    protected override void OnPixel(GridLevel.GridPixel pixel)
    {
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (Ref.level != null)
        {
            Ref.level.event_CutZone -= level_event_CutZone;
        }
    }
}
