/*
 * When destroyed, tells the mother ship set through SetMotherShip, if there is one, that this ship
 * has died.
 */
using UnityEngine;

public class ShipEnemy : MonoBehaviour {
    MotherShipEnemy _motherShip;

    void SetMotherShip(MotherShipEnemy motherShip) {
        _motherShip = motherShip;
    }

    void OnDestroy() {
        if (_motherShip != null){
            _motherShip.ShipDie();
        }
    }
}
