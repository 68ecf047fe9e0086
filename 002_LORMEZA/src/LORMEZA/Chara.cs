using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace LORMEZA
{
    /// <summary>
    /// A character: the motor of its body, its hit points, and the name whose letters it uses.
    /// The player is the Chara marked player (its PlayerController sits beside it).
    /// </summary>
    public class Chara : MonoBehaviour, IDamageable, IImpactable, IHoldable
    {
        [Header("Body")]
        public Rigidbody rb;
        /// <summary>
        /// m/s² toward movement; float.MaxValue reaches it at once.
        /// </summary>
        public float accelerate = 20f;
        public float turnSpeed = 720f;
        public float impactDecay = 20f;
        public Transform rightHand, hip, pocket;
        public Vector3 headPos = new Vector3(0, 2, 0);
        public HeadLook headLook;

        [Header("Identity")]
        public bool player;
        public bool clone;
        public string charaName = "";
        public NameText nameText;
        public CharacterProfile profile;
        public CharacterCreator.CreatedCharacter createdChara;

        [Header("Hit points")]
        public int MaxHP = 6;
        public int currentHP;
        public bool hittable = true;
        public UnityEvent onHit = new UnityEvent();

        [Header("State")]
        public Vector3 movement;
        public Vector3 impact;
        public bool blockExceptLetters;
        public List<Letter> heldLetters = new List<Letter>();

        public bool isRestricted { get; private set; }
        public TMP_FontAsset font => profile != null ? profile.font : null;
        public VoiceSet voiceSet => profile != null ? profile.voice : null;

        /// <summary>
        /// The end of a line also ends an emote started for it (Emote's second parameter).
        /// </summary>
        public bool speaking
        {
            set
            {
                if (!value && talkEmote)
                    CancelEmote();
            }
        }

        private readonly HashSet<object> blocks = new HashSet<object>();
        private Animator anim;
        private Transform leftGoal, rightGoal;
        private Vector3 appliedImpact;
        private bool talkEmote;

        /// <summary>
        /// The player in play; a LetterB clone is marked player too but is not the one the hearts show.
        /// </summary>
        private bool MainPlayer => player && !clone;

        private void Awake()
        {
            anim = GetComponent<Animator>();
            currentHP = MaxHP;
        }

        /// <summary>
        /// A clone is named and dressed by its maker, so only the others take their name and looks here.
        /// </summary>
        private void Start()
        {
            if (clone)
                return;
            CharacterCreator.SerializeableChosenOptions options = null;
            if (player)
            {
                GameManager gm = GameManager.instance;
                gm.playerInst = this;
                gm.ui.heartContainer.InitHearts(currentHP, MaxHP);
                charaName = gm.playerName;
                options = GameManager.chosenCharacterOptions;
                if (options == null && gm.sharedData.characters.TryGetValue("defaultPlayer", out CharacterProfile defaultPlayer))
                    options = defaultPlayer.chosenOptions;
            }
            else if (profile != null)
            {
                charaName = profile.charaName;
                options = profile.chosenOptions;
            }
            SetName(charaName, charaName, true);
            if (createdChara != null && options != null)
                createdChara.Generate(options);
        }

        /// <summary>
        /// Drives the body's own horizontal velocity toward movement, keeps its vertical velocity
        /// (gravity), and adds the decaying impact on top.
        /// </summary>
        private void FixedUpdate()
        {
            impact = Vector3.MoveTowards(impact, Vector3.zero, impactDecay * Time.fixedDeltaTime);
            if (rb == null)
                return;
            Vector3 own = rb.linearVelocity - appliedImpact;
            Vector3 goal = isRestricted ? Vector3.zero : new Vector3(movement.x, 0, movement.z);
            Vector3 walk = Vector3.MoveTowards(new Vector3(own.x, 0, own.z), goal, accelerate * Time.fixedDeltaTime);
            appliedImpact = impact;
            rb.linearVelocity = walk + Vector3.up * own.y + impact;
            if (goal != Vector3.zero)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(goal), turnSpeed * Time.fixedDeltaTime);
            if (anim != null)
                anim.SetFloat("speed", walk.magnitude);
        }

        #region Blocking

        public void SetBlock(object source, bool block)
        {
            if (block)
                blocks.Add(source);
            else
                blocks.Remove(source);
        }

        /// <summary>
        /// Blocked while any source holds a block, or while blockExceptLetters is set (letters still work then).
        /// </summary>
        public bool GetBlock()
        {
            return blocks.Count > 0 || blockExceptLetters;
        }

        public void Restrict()
        {
            isRestricted = true;
        }

        public void Unrestrict()
        {
            isRestricted = false;
        }

        #endregion

        #region Hits

        /// <summary>
        /// An Instant hit takes every point, any other one. The player's hearts follow, and at 0 the
        /// player's death starts; any other chara just stays at 0.
        /// </summary>
        public void TakeHit(Chara damager, DamageType damageType, bool trigger)
        {
            if (!hittable || currentHP <= 0)
                return;
            currentHP = damageType == DamageType.Instant ? 0 : currentHP - 1;
            onHit.Invoke();
            if (!MainPlayer)
                return;
            GameManager.instance.ui.heartContainer.UpdateHP(currentHP, MaxHP);
            if (currentHP <= 0)
                Die();
        }

        public bool BlockEffects()
        {
            return false;
        }

        /// <summary>
        /// dir comes normalised from every caller. A damaging impact is a blunt hit.
        /// </summary>
        public void AddImpact(Vector3 dir, float force, bool damage = true)
        {
            impact += dir * force;
            if (damage)
                TakeHit(null, DamageType.Blunt, false);
        }

        public void RestoreHearts(int count)
        {
            currentHP = Mathf.Clamp(currentHP + count, 0, MaxHP);
            if (MainPlayer)
                GameManager.instance.ui.heartContainer.UpdateHP(currentHP, MaxHP);
        }

        /// <summary>
        /// The death timeline ends in GameManager.Respawn and shows the HUD again when it reopens.
        /// </summary>
        private void Die()
        {
            GameManager gm = GameManager.instance;
            SetBlock(this, true);
            gm.ui.hud.gameObject.SetActive(false);
            gm.deathTimeline.gameObject.SetActive(true);
            gm.deathTimeline.DoEffects(this);
            if (gm.currentScene != null)
                gm.currentScene.onLose.Invoke();
        }

        #endregion

        #region Name and letters

        /// <summary>
        /// charaName is what the letters and dialogue go by; the label shows text, with one letter
        /// object per letter when withLetters is set.
        /// </summary>
        public void SetName(string newName, string text, bool withLetters)
        {
            charaName = newName;
            if (nameText != null)
                nameText.SetName(text, withLetters);
        }

        public LetterType? GetLetter(int letterPos)
        {
            if (letterPos < 0 || letterPos >= charaName.Length || charaName[letterPos] < 'A' || charaName[letterPos] > 'Z')
                return null;
            return (LetterType)(charaName[letterPos] - 'A');
        }

        /// <summary>
        /// Starts the letter at letterPos and returns it; nothing happens (null) outside the name,
        /// on a plain glyph, for a letter already out, or while a keyed block holds.
        /// </summary>
        public Letter TryLetter(int letterPos)
        {
            Letter letter = nameText != null && letterPos >= 0 && letterPos < nameText.letters.Length ? nameText.letters[letterPos] : null;
            if (blocks.Count > 0 || letter == null || letter.owner != null || !letter.gameObject.activeInHierarchy)
                return null;
            letter.owner = this;
            letter.released = false;
            letter.newKeyEvent = false;
            // A letter out of its slot no longer follows the name; each letter finds its way back itself.
            letter.transform.SetParent(null, true);
            letter.StartCoroutine(letter.DoActionAsync(nameText, letterPos));
            return letter;
        }

        /// <summary>
        /// A used letter keeps state its action never resets, so it is destroyed and a fresh one
        /// takes its slot.
        /// </summary>
        public void ReturnLetter(Letter letter, int pos)
        {
            heldLetters.Remove(letter);
            if (nameText != null && pos < nameText.letters.Length && nameText.letters[pos] == letter)
                nameText.letters[pos] = nameText.MakeLetter(pos);
            Destroy(letter.gameObject);
        }

        #endregion

        #region Animation

        public void StartIK(Transform leftGoal, Transform rightGoal)
        {
            this.leftGoal = leftGoal;
            this.rightGoal = rightGoal;
        }

        public void ClearIK(bool instant)
        {
            leftGoal = null;
            rightGoal = null;
            if (instant)
                OnAnimatorIK(0);
        }

        private void OnAnimatorIK(int layer)
        {
            SetIK(AvatarIKGoal.LeftHand, leftGoal);
            SetIK(AvatarIKGoal.RightHand, rightGoal);
        }

        private void SetIK(AvatarIKGoal goal, Transform target)
        {
            anim.SetIKPositionWeight(goal, target != null ? 1 : 0);
            if (target != null)
                anim.SetIKPosition(goal, target.position);
        }

        /// <summary>
        /// With whileSpeaking the emote ends with the line (speaking set false).
        /// </summary>
        public void Emote(string emoteName, bool whileSpeaking = false)
        {
            talkEmote = whileSpeaking;
            anim.CrossFade(emoteName, 0.2f);
        }

        public void CancelEmote()
        {
            talkEmote = false;
            anim.CrossFade("Idle", 0.2f);
        }

        #endregion
    }
}
