/*
 * A slide-in menu panel. Open activates it, slides its rect to openPosition over 0.2 seconds of
 * unscaled time, sets the GameManager block and selects defaultButton. Close and BlockedClose
 * slide it back and deactivate it after a matching realtime wait. One submenu at a time is tracked
 * by index, and submenus and subMenuBtns are indexed in parallel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace LORMEZA
{
    public class Menus : MonoBehaviour
    {
        public Selectable defaultButton;
        public SubMenu[] submenus;
        public Selectable[] subMenuBtns;
        public Vector2 closedPosition, openPosition;
        public RectTransform rect;
        /// <summary>
        /// -1 means no submenu is open; otherwise it is an index into both submenus and
        /// subMenuBtns.
        /// </summary>
        private int openedSubMenu = -1;
        public Selectable[] otherBtns;

        private bool open;
        public bool IsOpen()
        {
            return open;
        }
        void Start()
        {
            // The panel starts hidden and stays inactive until Open is called.
            gameObject.SetActive(false);
        }

        public void Open()
        {
            SetBtnsInteractable(true);
            GameManager.instance.SetBlock(true);
            open = true;
            gameObject.SetActive(true);
            // SetUpdate with independent update runs the tween on unscaled time, so it still moves
            // while timeScale is zero.
            rect.DOAnchorPos(openPosition, 0.2f).SetUpdate(isIndependentUpdate: true);
            defaultButton.Select();
        }

        public void Close(bool all)
        {
            GameManager.instance.SetBlock(false);
            CloseSubMenus(all);
            rect.DOAnchorPos(closedPosition, 0.2f).SetUpdate(isIndependentUpdate: true);
            open = false;
            // Might seem weird but it actually fixes the issue of
            // the menu being re-opened and auto-clicking
            EventSystem.current.SetSelectedGameObject(null);
            // The coroutine is started on GameManager, so it can still run if this object is
            // already inactive.
            GameManager.instance.StartCoroutine(DisableAfterClose());
        }

        /// <summary>
        /// Like Close, but it leaves the GameManager block and any open submenu as they are.
        /// </summary>
        public void BlockedClose()
        {
            rect.DOAnchorPos(closedPosition, 0.2f).SetUpdate(isIndependentUpdate: true);
            open = false;
            // Might seem weird but it actually fixes the issue of
            // the menu being re-opened and auto-clicking
            EventSystem.current.SetSelectedGameObject(null);
            StartCoroutine(DisableAfterClose());
        }

        private IEnumerator DisableAfterClose()
        {
            // The 0.2 second realtime wait matches the tween, so the panel is disabled only after
            // it has slid away.
            yield return new WaitForSecondsRealtime(0.2f);
            gameObject.SetActive(false);
        }

        public void OpenSubMenu(int i)
        {
            // Locks every main button while submenu i is shown; i must be a valid index into
            // submenus.
            SetBtnsInteractable(false);
            submenus[i].Show();
            openedSubMenu = i;
        }

        public void CloseSubMenus(bool all)
        {
            if (openedSubMenu != -1)
            {
                SetBtnsInteractable(true);
                submenus[openedSubMenu].Hide(all);
                // Gives focus back to the button that opened the submenu.
                subMenuBtns[openedSubMenu].Select();
                openedSubMenu = -1;
            }
        }

        private void SetBtnsInteractable(bool interactable)
        {
            foreach (Selectable s in subMenuBtns)
            {
                s.interactable = interactable;
            };
            foreach (Selectable s in otherBtns)
            {
                s.interactable = interactable;
            };
        }
    }
}
