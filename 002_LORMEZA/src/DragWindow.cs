/*
 * Closes a desktop window by having its ComputerSystem drop it and destroy it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DragWindow : MonoBehaviour
{
    public ComputerSystem computerSystem;
    public void Exit() {
        computerSystem.RemoveWindow(this);
    }
}
