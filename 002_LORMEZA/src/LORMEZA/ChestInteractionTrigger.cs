/*
 * Opens a chest when the player interacts. Interact writes Yarn variables describing the reward,
 * then the ChestOpenSequence coroutine tilts the lid, raises the item model, plays an effect, runs
 * the OpenChest dialogue and hands over money or the item. Player control is blocked during the
 * sequence, and the HUD fade and depth-of-field override are undone at the end. A successful open
 * records the persistent switch and destroys this component, while a refused item tilts the lid
 * back and leaves the chest usable. ForceOpen snaps the lid open with no reward or dialogue.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using Yarn.Unity;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
namespace LORMEZA
{
	public class ChestInteractionTrigger : InteractionTrigger
	{
		public Transform lid;
		public Transform itemSpawnPos;

		public PersistentSwitch persistentSwitch;
		public UnityEngine.VFX.VisualEffect visualEffect;
		public float effectDistance = 1f;
		public bool money;
		public int moneyAmount;
		public Item item;

		public UnityEvent onOpen;
		public UnityEvent onForcedOpen;
		public UnityEvent afterOpen;

		bool opened = false;

		/// <summary>
		/// Guarded by opened, so the snap-open and onForcedOpen happen once; it sets no Yarn
		/// variables and grants nothing.
		/// </summary>
		public void ForceOpen()
		{
			if(opened == false)
			{
				// Putting the 90 degree X rotation first tilts the lid about its parent's X axis,
				// which is the same end pose ChestOpenSequence tweens to.
				Quaternion endRot = (Quaternion.Euler(Vector3.right * 90f) * lid.localRotation).normalized;
				lid.localRotation = endRot;
				enabled = false;
				opened = true;



				onForcedOpen.Invoke();
				Destroy(this);
			}

		}

		public override void Interact()
		{
			// ForceOpen and a successful open both leave the component disabled or destroyed, so
			// this return stops a second reward.
			if(enabled == false)
				return;


			var variableStorage = GameManager.instance.dialogueRunner.VariableStorage;
			// These flags and values are set before the OpenChest dialogue starts so its script
			// can read them. With money set, the item field is ignored, and with neither reward,
			// both flags are false.
			if(money == true)
			{
				variableStorage.SetValue("$getMoney", true);
				variableStorage.SetValue("$getItem", false);

				GameManager.GetMoney(moneyAmount);
				variableStorage.SetValue("$newMoney", (float)moneyAmount);
			}
			else
			{
				if(item != null)
				{
					variableStorage.SetValue("$getMoney", false);
					variableStorage.SetValue("$getItem", true);

					variableStorage.SetValue("$newItem", item.nameWithArticle);
					variableStorage.SetValue("$getItemMessage", item.getMessage);
				}
				else
				{
					variableStorage.SetValue("$getMoney", false);
					variableStorage.SetValue("$getItem", false);
				}

			}

			StartCoroutine(ChestOpenSequence());

		}

		IEnumerator ChestOpenSequence()
		{
			float oldFocalLength = 0f;
			DepthOfField dof = null;
			// The old focal length is saved so the end of the sequence can restore it. If there is
			// no post-process profile or no Depth Of Field in it, dof stays null and the restore
			// is skipped.
			if(GameManager.instance.mainPostProcess != null &&GameManager.instance.mainPostProcess.profile.TryGet(out dof))
			{
				oldFocalLength = dof.focalLength.value;
				dof.focalLength.Override(0f);
			}

			GameManager.instance.ui.hud.DOFade(0f, 0.5f);

			opened = true;
			onOpen.Invoke();
		



			GameManager.instance.SetBlock(true);
			GameObject itemInst = null;
			if(item != null && item.worldSpaceItem != null)
			{
				// The model starts at 0.01 scale so it can grow out of the chest once the lid is
				// open.
				itemInst = Instantiate(item.worldSpaceItem, itemSpawnPos.position, Quaternion.identity);
				itemInst.transform.localScale = Vector3.one * 0.01f;
				GameManager.instance.activeItem = itemInst;
			}



			Quaternion startRot = lid.localRotation;
			Quaternion endRot = (Quaternion.Euler(Vector3.right * 90f) * lid.localRotation).normalized;
			float t = 0f;
			lid.DOLocalRotateQuaternion(endRot, .5f);
			yield return new WaitForSeconds(.5f);

			if(itemInst != null)
			{
				itemInst.transform.DOScale(1f, 1f);
				itemInst.transform.DOMoveY(itemInst.transform.position.y + 3f, 1f);
				yield return new WaitForSeconds(1f);
			}
			else
			{
				yield return new WaitForSeconds(1f);
			}

			// Example: with the camera at the origin, the item at (0,0,10) and effectDistance 1,
			// the effect lands at (0,0,11), beyond the item and facing away from the camera.
			Vector3 effectOrigin = (itemInst != null) ? itemInst.transform.position : itemSpawnPos.position;
			Vector3 effectDir = (effectOrigin - Camera.main.transform.position).normalized;
            visualEffect.transform.position = effectOrigin + effectDir * effectDistance;
			visualEffect.transform.LookAt(visualEffect.transform.position + effectDir);
			visualEffect.Play();

			GameManager.instance.dialogueRunner.StartDialogue("OpenChest");
			// Polling each frame holds the rest of the sequence until the dialogue closes.
			while(GameManager.instance.dialogueRunner.IsDialogueRunning)
				yield return null;


			visualEffect.gameObject.SetActive(false);


			bool gotItems = true;
			if(money == true)
			{
				GameManager.instance.money += moneyAmount;
			}
			else
			{
				// GetItem's result decides the outcome, while a money chest keeps gotItems true.
				gotItems = GameManager.instance.GetItem(item);

				// When the item is refused, the lid lerps back from open to where it started over
				// about half a second (t falls by 2 per second from 1).
				if(!gotItems)
				{
					t = 1f;
					while(t >= 0f)
					{
						t -= Time.deltaTime * 2f;

						lid.localRotation = Quaternion.Lerp(startRot, endRot, t);

						yield return null;
					}
				}

			}





			GameManager.instance.SetBlock(false);
			// A refused item leaves the chest closed, unrecorded and interactable, to be opened again.
			enabled = !gotItems;

			if(itemInst != null)
			{
				if(GameManager.instance.playerInst.pocket != null)
				{
					itemInst.transform.DOScale(0.05f, .5f);
					var tweener = itemInst.transform.DOMove(GameManager.instance.playerInst.pocket.position, .5f);
					// Re-targeting the tween on every update makes the item follow the pocket if
					// the player moves during the half second.
					tweener.OnUpdate(() => tweener.ChangeEndValue(GameManager.instance.playerInst.pocket.position, true));

					yield return new WaitForSeconds(.5f);
				}

				Destroy(itemInst);
			}

			// Writing the switch's bool is what records the chest as opened.
			if(gotItems)
				GameManager.instance.SetBool(persistentSwitch.TrueVarName(), true);

			GameManager.instance.ui.hud.DOFade(1f, 0.5f);


			if(gotItems)
			{
				afterOpen.Invoke();
				// Destroy is deferred until after the current frame's update, so the prompt hide
				// and the depth-of-field restore below still run.
				Destroy(this);

				GameManager.instance.ui.interactPrompt.Hide();
			}


			if(GameManager.instance.mainPostProcess != null && dof != null)
			{
				dof.focalLength.Override(oldFocalLength);
			}
		}
	}
}
