/*
 * Burns a sign away when the Yarn variable $removeNextSign is true. The listed components are
 * disabled, the detached fire plays for burnTime, and then the persistent switch's bool is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace LORMEZA
{
    public class RemovableSign : MonoBehaviour
    {
        public PersistentSwitch persistentSwitch;
        public float burnTime = 2f;
        public MonoBehaviour[] componentsToDisable;
        public ParticleSystem fire;

        public void CheckRemoval()
        {
            if(GameManager.instance.dialogueRunner.VariableStorage.TryGetValue("$removeNextSign", out bool result))
            {
                if(result)
                    GameManager.instance.StartCoroutine(Burn());
            }
        }

        public void Remove()
        {
            Destroy(gameObject);
        }

        IEnumerator Burn()
        {
            foreach (var item in componentsToDisable)
            {
                item.enabled = false;
            }

            GameManager.instance.playerInst.GetComponent<PlayerController>().ChooseInteract();

            // Detaching keeps the fire alive past the sign. It is destroyed 10 seconds after the
            // switch is set, unless it is already gone.
            fire.transform.parent = null;
            fire.gameObject.SetActive(true);
            fire.Play();
            yield return new WaitForSeconds(burnTime);

            GameManager.instance.SetBool(persistentSwitch.TrueVarName(), true);

            yield return new WaitForSeconds(10f);
            if(fire != null && fire.gameObject != null)
                Destroy(fire.gameObject);
        }
    }
}
