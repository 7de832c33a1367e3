/*
 * Listens to the level's cast-enemy event from awake until destroy. When the event names this
 * object, it breaks that finger's touch line and plays the break sound.
 */
using UnityEngine;

public class SmallEnemy : MonoBehaviourExtension {
    protected void OnAwake() {
        Ref.level.event_CastEnemy += level_event_CastEnemy;
    }

    protected void OnDestroy() {
        // The check skips unsubscribing when the level reference is gone.
        if(Ref.level != null)
            Ref.level.event_CastEnemy -= level_event_CastEnemy;
    }

    void level_event_CastEnemy(int fingerId, GameObject enemy, Collider coll) {
        if (enemy == gameObject) {
            OnTouchSharpLine(fingerId);
        }
    }

    protected void OnTouchSharpLine(int fingerId) {
        Ref.level.BreakTouchLine(fingerId);
        Ref.sound.PlaySfx("BreakLine", 1);
    }
}
