/*
 * Handles doors that change scene. A door without requireInteraction changes scene as soon as the
 * player walks into its trigger. An interaction door first swings open, through its Animator or by
 * rotating doorTransform, and then starts the transition. After a scene loads, SpawnPlayerAtDoor
 * places a new player at the spawn point. If party members follow and a follow zone is set, the
 * zone is handed this door and the door is shown already open.
 */
using DG.Tweening;
using UnityEngine;

namespace LORMEZA
{
    public class Door : InteractionTrigger
    {
        public string doorName;
        public string destinationSceneName;
        public string destinationDoorName;

        public string destName
        {
            get { return destinationSceneName; }
            set { destinationSceneName = value; }
        }
		public bool defaultDoor = false;
        public bool requireInteraction = false;
        public Transform doorTransform;
        public Transform spawnTransform;
        public bool leftHinge;
        public DoorFollowZone doorFollowZone;
		public Animator doorAnimator;
        public AudioSource openAud;
        public AudioSource closeAud;
        public string guid = "";
		
        private void Awake()
        {
            // Only interaction doors show the interaction prompt.
            showPrompt = requireInteraction;
        }

        public PlayerController SpawnPlayerAtDoor(PlayerController playerPrefab)
        {
            // Falls back to the door's own transform when no spawn point is set.
            var sp = (spawnTransform == null) ? transform : spawnTransform;
            
            PlayerController spawnedPlayer =
                Instantiate<PlayerController>(playerPrefab, sp.position, sp.rotation);

            // If we have characters following us, start them out behind us
            if (GameManager.instance.inParty.Count > 0 && doorFollowZone != null)
            {
                doorFollowZone.Initiate(this);
                
                SwingDoor(false, true);
            }
            
            return spawnedPlayer;
        }
        

        private void OnTriggerEnter(Collider other)
        {
            if (other.GetComponent<PlayerController>())
            {
                // Walk-through doors react to any collider carrying a PlayerController;
                // interaction doors leave the transition to Interact.
                if (requireInteraction is false)
                {
                    GameManager.StartSceneTransition(destinationSceneName, destinationDoorName);
                }
            }
        }

        public override void Interact()
        {
            if (requireInteraction)
            {
                // With neither an animator nor a transform the swing is skipped, but the
                // transition still starts.
                if (doorTransform || doorAnimator)
                {
                    SwingDoor();
                }
                
                GameManager.StartSceneTransition(destinationSceneName, destinationDoorName);
            }
        }

        private void SwingDoor(bool reverse = false, bool instant = false)
        {
            // An Animator takes priority over doorTransform. The instant case fires warpOpen
            // without sound, and the open bool is set either way.
            if (doorAnimator)
            {
                if (instant)
                {
                    doorAnimator.SetTrigger("warpOpen");
                }
                else
                {
                    if (reverse)
                    {
                        if (closeAud)
						{
							closeAud.Play();
						}
                    }
                    else
                    {
                        if (openAud)
						{
							openAud.Play();
						}
                    }
                }
                
                doorAnimator.SetBool("open", !reverse);
                return;
            }
            
			
            // A door with neither an animator nor a transform has nothing to swing.
            if (!doorTransform)
                return;

            // Turns a further 90 degrees about the vertical axis from the current rotation. Left
            // hinge and reverse each flip the sign, so a left-hinged door closing turns +90 and
            // undoes its -90 opening.
            Quaternion rot = doorTransform.rotation * Quaternion.Euler(Vector3.up * 90 * ((leftHinge)  ? -1 : 1) * ((reverse) ? -1 : 1));

            if (instant)
            {
                doorTransform.rotation = rot;
            }
            else
            {
                // Tweens to the target over one second with DOTween while the matching sound
                // plays.
                doorTransform.DORotateQuaternion(rot, 1f);
                
                if (reverse)
                {
                    if (closeAud)
                    {
                        closeAud.Play();
                    }
                }
                else
                {
                    if (openAud)
                    {
                        openAud.Play();
                    }
                }
            }
            
            
        }

        public void Close()
        {
            // Closing is always animated, never instant.
            SwingDoor(true);
        }
    }
}
