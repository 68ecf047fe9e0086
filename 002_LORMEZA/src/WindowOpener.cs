/*
 * Wires a button so that a click asks the ComputerSystem to open this window prefab, or bring it
 * to the front if it is already open.
 */
using UnityEngine;
using UnityEngine.UI;

public class WindowOpener : MonoBehaviour
{
    public ComputerSystem computerSystem;
    public DragWindow window;
    public Button button;
    void Start() {
        button.onClick.AddListener(()=> {computerSystem.AddWindow(window);});
    }
}
