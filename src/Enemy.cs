using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// Base of the level units. Each frame it hands the subclass the grid pixel under the unit's centre
/// (OnPixel), then OnTick, and spins the unit by rotate; a unit moves only by the rigidbody velocity
/// its subclass sets. A line that touches the unit is broken unless the subclass says otherwise.
/// </summary>
public class Enemy : MonoBehaviourExtension
{
    /// <summary>
    /// Sides on which a blocking cell lies; a corner is two flags.
    /// </summary>
    [System.Flags]
    public enum SideBorder
    {
        NONE = 0,
        LEFT = 1,
        RIGHT = 2,
        TOP = 4,
        BOTTOM = 8
    }

    /// <summary>
    /// Active units, in the order they were enabled.
    /// </summary>
    public static List<Enemy> enemyInsts = new List<Enemy>();

    public static readonly Vector2[] DIAGONAL =
    {
        new Vector2(1, 1).normalized,
        new Vector2(-1, 1).normalized,
        new Vector2(1, -1).normalized,
        new Vector2(-1, -1).normalized
    };

    public static readonly Vector2[] SQUARE =
    {
        new Vector2(1, 0),
        new Vector2(-1, 0),
        new Vector2(0, 1),
        new Vector2(0, -1)
    };

    /// <summary>
    /// Snap order: the side neighbours first, so a flat wall gives a flat bounce.
    /// </summary>
    private static readonly IntVector2[] NEAR =
    {
        new IntVector2(-1, 0), new IntVector2(1, 0), new IntVector2(0, -1), new IntVector2(0, 1),
        new IntVector2(-1, -1), new IntVector2(1, -1), new IntVector2(-1, 1), new IntVector2(1, 1)
    };

    public float speed;
    /// <summary>
    /// Spin, degrees per second about Z.
    /// </summary>
    public float rotate;
    /// <summary>
    /// Paid when the unit dies.
    /// </summary>
    public int score;
    /// <summary>
    /// The score counts toward the score star.
    /// </summary>
    public bool isLevelScoreStar;
    /// <summary>
    /// Drops a random bonus when it dies.
    /// </summary>
    public bool isBonus;
    /// <summary>
    /// An independent unit, not one made by another unit.
    /// </summary>
    public bool isEnemySingly = true;
    /// <summary>
    /// A guardian keeps this unit alive: OnDie only sets isTryDie.
    /// </summary>
    [HideInInspector]
    public bool isDiePrevent;
    [HideInInspector]
    public bool isTryDie;

    protected Transform enemyContainer;
    protected Vector3 _lastPosition;
    /// <summary>
    /// Above 0, ChangeRotate turns in 1/_speedRotateAnim seconds instead of at once.
    /// </summary>
    protected float _speedRotateAnim;
    protected bool _isDisableWhenWin = true;

    private bool _isDie;
    private Vector2 _side8;

    #region Life cycle

    protected virtual void OnAwake()
    {
        enemyContainer = RefGameObject.GetRef("Enemy").transform;
        Ref.level.event_CastEnemy += _Level_event_CastEnemy;
    }

    protected virtual void OnStart()
    {
    }

    private void OnEnable()
    {
        enemyInsts.Add(this);
    }

    private void OnDisable()
    {
        enemyInsts.Remove(this);
    }

    protected virtual void OnDestroy()
    {
        if (Ref.level != null)
        {
            Ref.level.event_CastEnemy -= _Level_event_CastEnemy;
        }
    }

    private void OnUpdate()
    {
        // A won level stops its units where they are.
        if (_isDisableWhenWin && Ref.level.isWinGame)
        {
            rigidbody.velocity = Vector3.zero;
            return;
        }
        OnPixel(Ref.gridLevel.GetPixel(pixelPosition));
        OnTick();
        if (rotate != 0)
        {
            transform.localRotation = Quaternion.Euler(0, 0, transform.localRotation.eulerAngles.z + rotate * Time.deltaTime);
        }
    }

    private void LateUpdate()
    {
        OnLateTick();
    }

    protected virtual void OnTick()
    {
    }

    protected virtual void OnLateTick()
    {
    }

    /// <summary>
    /// The pixel under the unit's centre, every frame, off-grid cells included (they do not exist).
    /// </summary>
    protected virtual void OnPixel(GridLevel.GridPixel pixel)
    {
    }

    /// <summary>
    /// Grid cell under the unit's centre.
    /// </summary>
    protected IntVector2 pixelPosition
    {
        get { return Ref.gridLevel.GetLocalByGlobal(transform.position); }
    }

    #endregion

    #region Death

    /// <summary>
    /// Pays the score, breaks the unit into pixels when it is in view, drops a bonus if it carries
    /// one, and removes it. A protected unit only marks that it tried to die.
    /// </summary>
    protected virtual void OnDie()
    {
        if (isDiePrevent)
        {
            isTryDie = true;
            return;
        }
        if (!_isDie)
        {
            List<tk2dSprite> pixels = Ref.levelCamera.view.Contains(transform.position)
                ? AppManager.DestroyPixel(GetComponentInChildren<tk2dBaseSprite>(), SelectablePixel())
                : new List<tk2dSprite>();
            Ref.level.AnimateDieEnemy(pixels, transform.position, score);
            if (isBonus)
            {
                Ref.level.TryAddRandomBonus(transform.position);
            }
            DieThis();
        }
    }

    /// <summary>
    /// Removes the unit once, with its die sound unless silent. A standing star on the unit is
    /// collected (OnPreDestroy) first.
    /// </summary>
    public void DieThis(bool isSilent = false)
    {
        if (!_isDie)
        {
            _isDie = true;
            string sound = GetSound_EnemyDie();
            if (sound != null && !isSilent)
            {
                Ref.sound.PlaySfx(sound, 1);
            }
            BroadcastMessage("OnPreDestroy", SendMessageOptions.DontRequireReceiver);
            Destroy(gameObject);
        }
    }

    protected virtual string GetSound_EnemyDie()
    {
        return "EnemyDie";
    }

    /// <summary>
    /// Keeps every n-th diagonal of the death pixels.
    /// </summary>
    protected virtual int SelectablePixel()
    {
        return 2;
    }

    #endregion

    #region Lines

    private void _Level_event_CastEnemy(int fingerId, GameObject enemy, Collider coll)
    {
        // Raised for every unit; only the unit hit reacts.
        if (enemy == gameObject)
        {
            OnTouchCutLine(fingerId, coll);
        }
    }

    protected virtual void OnTouchCutLine(int fingerId, Collider coll)
    {
        OnTouchSharpLine(fingerId, coll);
    }

    protected virtual void OnTouchSharpLine(int fingerId, Collider coll)
    {
        Ref.level.BreakTouchLine(fingerId);
        Ref.sound.PlaySfx("BreakLine", 1);
    }

    #endregion

    #region Movement

    /// <summary>
    /// Moves the unit onto a neighbouring pixel without armor, the one facing back along its
    /// velocity (else onto the cell it came from this frame), and returns the side on which the
    /// cell it left lies; NONE (unit unmoved) if there is none.
    /// </summary>
    protected SideBorder TrySnapToNearPixel()
    {
        return _TrySnap(false);
    }

    /// <summary>
    /// As TrySnapToNearPixel, onto an open (edge) pixel only.
    /// </summary>
    protected SideBorder TrySnapToNearOpenPixel()
    {
        return _TrySnap(true);
    }

    private SideBorder _TrySnap(bool isOpen)
    {
        GridLevel grid = Ref.gridLevel;
        IntVector2 cell = pixelPosition;
        Vector3 velocity = rigidbody.velocity;
        System.Func<IntVector2, bool> isFree = x => grid.GetPixel(x).isExists && !grid.GetPixel(x).isArmor && (!isOpen || grid.IsOpenDiagonalPixel(x));
        // A fast unit can pass a whole cell in one frame.
        IntVector2 target = grid.GetLocalByGlobal(transform.position - velocity * Time.deltaTime);
        bool isNear = false;
        float bestDot = float.MinValue;
        for (int i = 0; i < NEAR.Length && !(isNear && i >= 4); i++)
        {
            float dot = -(NEAR[i].x * velocity.x + NEAR[i].y * velocity.y);
            if (dot > bestDot && isFree(cell + NEAR[i]))
            {
                target = cell + NEAR[i];
                bestDot = dot;
                isNear = true;
            }
        }
        if (target == cell || !isFree(target))
        {
            return SideBorder.NONE;
        }
        transform.position = grid.GetGlobalByLocal(target);
        IntVector2 left = cell - target;
        return (left.x < 0 ? SideBorder.LEFT : left.x > 0 ? SideBorder.RIGHT : SideBorder.NONE) |
               (left.y < 0 ? SideBorder.BOTTOM : left.y > 0 ? SideBorder.TOP : SideBorder.NONE);
    }

    /// <summary>
    /// Turns the velocity away from the blocked side on each blocked axis.
    /// </summary>
    protected Vector3 BounceVelocity(SideBorder side, Vector3 velocity)
    {
        if ((side & SideBorder.LEFT) != 0)
        {
            velocity.x = Mathf.Abs(velocity.x);
        }
        if ((side & SideBorder.RIGHT) != 0)
        {
            velocity.x = -Mathf.Abs(velocity.x);
        }
        if ((side & SideBorder.BOTTOM) != 0)
        {
            velocity.y = Mathf.Abs(velocity.y);
        }
        if ((side & SideBorder.TOP) != 0)
        {
            velocity.y = -Mathf.Abs(velocity.y);
        }
        return velocity;
    }

    /// <summary>
    /// The direction of velocity rounded to one of eight, times speed. A zero velocity keeps the
    /// last direction, so a unit slowed to a stop sets off the same way.
    /// </summary>
    protected Vector3 SnapSide8Velocity(Vector3 velocity, float speed)
    {
        if (velocity.x != 0 || velocity.y != 0)
        {
            _side8 = ClassExtension.AngleTo2(Mathf.Round(velocity.Angle2D() / 45f) * 45f);
        }
        return _side8 * speed;
    }

    /// <summary>
    /// An axis direction times speed along the open edge from cell: the one nearest the velocity
    /// among those whose next cell is an open pixel.
    /// </summary>
    protected Vector3 MoveVelocity(IntVector2 cell, Vector3 velocity, float speed)
    {
        Vector2 result = Vector2.zero;
        float bestDot = float.MinValue;
        bool isBestOpen = false;
        foreach (Vector2 side in SQUARE)
        {
            bool isOpen = Ref.gridLevel.IsOpenDiagonalPixel(cell + new IntVector2(side));
            float dot = side.x * velocity.x + side.y * velocity.y;
            if (isOpen && !isBestOpen || isOpen == isBestOpen && dot > bestDot)
            {
                result = side;
                bestDot = dot;
                isBestOpen = isOpen;
            }
        }
        return result * speed;
    }

    /// <summary>
    /// Turns the unit to face its velocity (local +y ahead).
    /// </summary>
    protected void ChangeRotate()
    {
        Quaternion face = Quaternion.Euler(0, 0, rigidbody.velocity.Angle2D() + 180);
        if (_speedRotateAnim > 0)
        {
            HOTween.To(transform, 1f / _speedRotateAnim, new TweenParms().Prop("localRotation", face).AutoKill(true));
        }
        else
        {
            transform.localRotation = face;
        }
    }

    #endregion
}
