/*
 * Interaction trigger that invokes onInteract, optionally first walking the player to
 * standPosition and turning them toward lookPos.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace LORMEZA
{
    public class EventInteractionTrigger : InteractionTrigger
    {
        public UnityEvent onInteract = new UnityEvent();

        public Transform standPosition;
        public Transform lookPos;

        public override void Interact() {
            // A disabled component ignores interaction entirely.
            if (enabled) {
                if (standPosition != null) {
                    StartCoroutine(MoveAndInteract());
                } else {
                    if (lookPos != null) {
                        GameManager.LookDirection("player", lookPos.position);
                    }
                    onInteract.Invoke();
                }
            }
        }

        private IEnumerator MoveAndInteract() {
            // Waits for the move to finish so the look and the event happen only after the player
            // arrives.
            yield return GameManager.MoveChara("player", standPosition.gameObject, 1, true);
            if (lookPos != null) {
                GameManager.LookDirection("player", lookPos.position);
            }
            onInteract.Invoke();
        }
    }
}
