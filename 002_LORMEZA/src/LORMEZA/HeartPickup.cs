/*
 * Restores one heart to the first Chara that enters the trigger, then destroys the parent object
 * while the detached audio plays out.
 */
using UnityEngine;

namespace LORMEZA
{
	public class HeartPickup : MonoBehaviour
	{
		public AudioClip recoverSound;
		public AudioSource aud;

		/// <summary>
		/// collected stops a second restore from another collider entering before the deferred
		/// destroy.
		/// </summary>
		bool collected = false;

		void OnTriggerEnter(Collider other)
		{
			var chara = other.GetComponent<Chara>();

			if(chara != null && collected == false)
			{
				collected = true;
				chara.RestoreHearts(1);

				aud.transform.parent = null;
				aud.Play();
				Destroy(transform.parent.gameObject);
				Destroy(aud.gameObject, 1f);
			}

		}
	}
}
