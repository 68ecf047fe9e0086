/*
 * Drives a claw rig that reaches for the in-world copy of the pause menu and carries it off. Until
 * the grab, LateUpdate keeps the 3D menu at the screen position of the UI menu panel. A Menu input
 * starts GrabCoroutine when the Yarn flag, trigger range and grab state allow it. Return later
 * plays the motion in reverse and restores the 2D menus and money display. Both coroutines hold
 * doingSpecialAction for their whole run and rely on timed waits that match the DOTween durations.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Yarn.Unity;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace LORMEZA
{
	public class MenuClaw : MonoBehaviour
	{
		public Transform menu;
		public Transform horizontalBone;
		public Transform verticalBone;
		public Transform clawBone1;
		public Transform clawBone2;
		public Camera cam;
		public float menuStartDist;
		public float vertStoppingDistance = .3f;
		public float horStoppingDistance = .2f;
		public float startupTime = 2f;
		public float fingerTurn = 10f;
		public AudioSource aud;
		public SpecialSceneStuff sceneStuff;

		public UnityEvent onFinished;
		PlayerActions playerActions;
		bool grabbed;

		bool inRange = false;
		float grabbedFromZ;
		float grabbedFromY;

		private Quaternion originalRotation;

		void OnTriggerEnter(Collider other)
		{
			// inRange follows the player entering and leaving this trigger and is one of the grab
			// conditions.
			if(other.gameObject == GameManager.instance.playerInst.gameObject)
			{
				inRange = true;
			}
		}

		void OnTriggerExit(Collider other)
		{
			if(other.gameObject == GameManager.instance.playerInst.gameObject)
			{
				inRange = false;
			}
		}

		void Start()
		{
			cam = Camera.main;

			// This component owns its PlayerActions instance, enabling it here and disabling it in
			// OnDestroy.
			playerActions = new PlayerActions();
			playerActions.Gameplay.Menu.started += Grab;
			playerActions.Gameplay.Enable();

			menu.gameObject.SetActive(false);

			sceneStuff.menuClaw = this;
		}

		void OnDestroy()
		{
			playerActions.Gameplay.Menu.started -= Grab;
			playerActions.Gameplay.Disable();
		}

		private void LateUpdate()
		{
			if(grabbed == false)
			{
				// The panel's rect centre is used as screen pixels and placed menuStartDist in
				// front of the camera. Looking at the position minus the camera's forward turns
				// the menu's front toward the camera.
				var rect = GameManager.instance.ui.menus.rect;
				var center = rect.TransformPoint(rect.rect.center);
				var pos = new Vector3(center.x, center.y, menuStartDist);
				var worldPos = Camera.main.ScreenToWorldPoint(pos);
				menu.transform.position = worldPos;
				menu.transform.LookAt(menu.transform.position - cam.transform.forward);
			}
		}

		public bool MeetsConditions()
		{
			// Return never resets grabbed, so after the first grab this stays false.
			return GameManager.instance.dialogueRunner.VariableStorage.TryGetValue("$gaveFrenkFirstTriangles", out bool gaveTriangle) == true && gaveTriangle == true && inRange == true && grabbed == false;
		}

		public void Grab(InputAction.CallbackContext ctx)
		{
			// A press while the grab already runs is ignored, like the player's own Menu press.
			if(MeetsConditions() && !GameManager.instance.doingSpecialAction)
			{
				StartCoroutine(GrabCoroutine());
			}
		}

		public void Return()
		{
			StartCoroutine(ReturnCoroutine());
		}

		IEnumerator GrabCoroutine()
		{
			GameManager.instance.doingSpecialAction = true;

			menu.gameObject.SetActive(true);
			GameManager.instance.ui.menus.rect.gameObject.SetActive(false);
			GameManager.instance.ui.moneyUI.gameObject.SetActive(false);

			yield return new WaitForSeconds(startupTime);

			float startZ = horizontalBone.position.z;
			float startY = verticalBone.position.y;

			horizontalBone.DOMoveZ(menu.position.z + horStoppingDistance, 1f);
			aud.Play();

			yield return new WaitForSeconds(1f);

			// The reach positions are stored so ReturnCoroutine can move back to them before
			// releasing the menu.
			grabbedFromZ = horizontalBone.position.z;

			verticalBone.DOMoveY(menu.position.y - vertStoppingDistance, 1f);

			yield return new WaitForSeconds(1.2f);

			aud.Stop();
			grabbedFromY = verticalBone.position.y;


			// The fingers close by turning opposite ways around X by fingerTurn, and
			// ReturnCoroutine turns them back by the same amount.
			clawBone1.DORotate(clawBone1.transform.rotation.eulerAngles + (Vector3.right * fingerTurn), 1f);
			clawBone2.DORotate(clawBone2.transform.rotation.eulerAngles + (Vector3.left * fingerTurn), 1f);

			yield return new WaitForSeconds(0.6f);

			// Setting grabbed stops LateUpdate from pinning the menu to the screen; the saved
			// rotation is restored on return.
			grabbed = true;
			originalRotation = menu.rotation;
			menu.DORotate(Vector3.up * 180f, 0.4f);
			yield return new WaitForSeconds(0.6f);
			aud.Play();

			// Parenting with the world position kept lets the menu ride up and back with the claw.
			menu.transform.SetParent(verticalBone, true);

			verticalBone.DOMoveY(startY, 1f);

			yield return new WaitForSeconds(1f);

			horizontalBone.DOMoveZ(startZ, 1f);

			yield return new WaitForSeconds(1f);
			aud.Stop();

			onFinished.Invoke();

			GameManager.instance.doingSpecialAction = false;

		}


		IEnumerator ReturnCoroutine()
		{
			GameManager.instance.doingSpecialAction = true;

			float startZ = horizontalBone.position.z;
			float startY = verticalBone.position.y;

			// Uses the positions recorded in GrabCoroutine, so it expects a grab to have run
			// first.
			horizontalBone.DOMoveZ(grabbedFromZ, 1f);
			aud.Play();

			yield return new WaitForSeconds(1f);


			verticalBone.DOMoveY(grabbedFromY, 1f);

			yield return new WaitForSeconds(1.2f);

			aud.Stop();

			clawBone1.DORotate(clawBone1.transform.rotation.eulerAngles + (Vector3.left * fingerTurn), 0.4f);
			clawBone2.DORotate(clawBone2.transform.rotation.eulerAngles + (Vector3.right * fingerTurn), 0.4f);
			menu.DORotateQuaternion(originalRotation, 0.4f);

			yield return new WaitForSeconds(0.6f);

			// Unparenting after the fingers open leaves the menu where it was set down.
			menu.transform.SetParent(null, true);

			verticalBone.DOMoveY(startY, 1f);
			aud.Play();

			yield return new WaitForSeconds(1f);

			horizontalBone.DOMoveZ(startZ, 1f);

			yield return new WaitForSeconds(1f);
			aud.Stop();

			// The 2D menu and money display come back only after the claw finishes and the flag
			// clears; then the menus are closed and SetBlock(true) is applied.
			GameManager.instance.ui.menus.BlockedClose();

			menu.transform.DOMove(menu.transform.position + menu.transform.up * 0.2f, 0.2f);

			yield return new WaitForSeconds(0.2f);

			GameManager.instance.doingSpecialAction = false;

			GameManager.instance.ui.moneyUI.gameObject.SetActive(true);
			GameManager.instance.ui.menus.rect.gameObject.SetActive(true);
			GameManager.instance.ui.CloseMenus();

			GameManager.instance.SetBlock(true);


		}

	}
}
