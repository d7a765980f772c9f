/*
 * A 2D trigger that calls InTrap on any entering collider that has a PlayerRigidbodyItem.
 */
using Game.Module.Player;
using UnityEngine;

public class TrapTrigger : MonoBehaviour {
    private void OnTriggerEnter2D(Collider2D collision) {
        PlayerRigidbodyItem _componet = collision.GetComponent<PlayerRigidbodyItem>();
        if (_componet != null) {
            _componet.InTrap();
        }
    }
}
