/*
 * Base for interactables: prompt text, prompt height, prompt visibility, and an Interact action
 * that subclasses implement.
 */
using UnityEngine;

public abstract class InteractionTrigger : MonoBehaviour
{
    public string promptLabel = "Interact";
    public float promptHeight = 2;
    public bool showPrompt = true;
    public abstract void Interact();
}
