/*
 * Holds the session state and drives it: scene changes, saving and loading, checkpoints, time
 * scale, party and character lookups, and camera cuts. Other code reaches it through the static
 * instance set in Awake, and the static methods act on that instance, so none may run before a
 * manager exists. A scene change clears the current scene, loads the new one, places the player at
 * a door, records that door in the dialogue variables and saves. The dialogue variables are the
 * store shared by saves and switches. RestoreSave reads a save back and arranges for the player to
 * be placed once the next scene loads.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cinemachine;
using DG.Tweening;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using Yarn.Unity;

namespace LORMEZA
{
    /// <summary>
    /// The one manager every scene leans on. It lives on a prefab that GameManagerLoader
    /// instantiates when no manager exists yet, and it survives scene loads.
    /// </summary>
    public class GameManager : MonoBehaviour
    {
        /// <summary>
        /// Set by each manager's Awake, so the latest one to wake is the one used.
        /// </summary>
        public static GameManager instance;
        /// <summary>
        /// Path of the save file. While it is null, Save writes nothing.
        /// </summary>
        public static string saveLocation { get; set; }
        public static CharacterCreator.SerializeableChosenOptions chosenCharacterOptions { get; set; }

        [Header("References")]
        public UI ui;
        public SharedData sharedData;
        public DialogueRunner dialogueRunner;
        public AchievementsManager achievementManager;
        public MusicPlayer musicPlayer;
        public EventSystem eventSystem;
        public CinemachineBrain cineBrain;
        public CinemachineVirtualCamera mainVirtualCam;
        public CinemachineVirtualCamera closeUpCam;
        public CinemachineImpulseListener impulseListener;
        public Volume mainPostProcess;
        public MMF_Player shaker;
        public AudioSource confirmSound, navSound;
        public DeathTimeline deathTimeline;

        [Header("Settings")]
        public bool useAddressables;
        public bool cancelAnims = true;
        public bool closeLook;
        public bool autoLook;

        [Header("State")]
        public PlayerData playerData = new PlayerData();
        public Chara playerInst;
        public string playerName = "";
        public List<CharacterProfile> inParty = new List<CharacterProfile>();
        public int money;
        public List<string> otherNames = new List<string>();
        public bool transitioning;
        public SpecialSceneStuff currentScene;
        public bool doingSpecialAction;
        public GameObject activeItem;
        public bool cancelingDialogue;
        public float defaultMusicVolume;

        /// <summary>
        /// The party members present in the current scene.
        /// </summary>
        public IEnumerable<Chara> partyInst => FindObjectsByType<Chara>(FindObjectsSortMode.None).Where(c => c.profile != null && inParty.Contains(c.profile));

        /// <summary>
        /// Set through SetBlock. GetBlock also counts doingSpecialAction.
        /// </summary>
        private bool blocked;
        /// <summary>
        /// Seconds of real time played. It is added to every frame, written to saves and read back
        /// from them.
        /// </summary>
        private float playTime;
        /// <summary>
        /// Switches re-evaluated on every SetBool. Destroyed ones are pruned at that point.
        /// </summary>
        private readonly List<PersistentSwitch> switches = new List<PersistentSwitch>();
        /// <summary>
        /// A null checkpointScene means there is no checkpoint, and Respawn then uses the last
        /// scene and door.
        /// </summary>
        private string checkpointScene, checkpointDoor;
        private List<CharacterProfile> checkpointParty;
        private CinemachineVirtualCameraBase cutCam;
        /// <summary>
        /// Shared by StopTime and StartTime, so a new time change can kill one still running.
        /// </summary>
        private static Tween timeTween;

        private void Awake()
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// The pause menu's settings page is initialised two frames late, like the title's, after
        /// the other objects have had their own Start.
        /// </summary>
        private IEnumerator Start()
        {
            yield return null;
            yield return null;
            ui.settings.Init();
        }

        private void Update()
        {
            // Uses unscaled time so play time keeps counting while StopTime holds the time scale
            // at zero.
            playTime += Time.unscaledDeltaTime;
        }

        #region Scenes

        public static void StartSceneTransition(string sceneName, string doorName)
        {
            // Runs on the instance, so the transition continues however the caller ends.
            instance.StartCoroutine(instance.SceneTransition(sceneName, doorName));
        }

        private IEnumerator SceneTransition(string sceneName, string doorName)
        {
            // A request made while another transition runs is dropped, not queued.
            if (transitioning)
                yield break;
            transitioning = true;
            // The old scene's exit event fires before the load, and currentScene stays null until
            // the new scene calls RegisterScene.
            if (currentScene != null)
                currentScene.onExitScene.Invoke();
            currentScene = null;

            // With addressables, the scene name is a key into sharedData.scenes; otherwise it is
            // the scene's build name.
            if (useAddressables)
                yield return Addressables.LoadSceneAsync(sharedData.scenes[sceneName]);
            else
                yield return SceneManager.LoadSceneAsync(sceneName);

            // Runs after the load completes, so the doors searched belong to the new scene.
            SpawnPlayer(doorName);

            // Stored before Save so the save carries them. Respawn and SpawnAfterContinue read
            // them back.
            var vars = dialogueRunner.VariableStorage;
            vars.SetValue("$lastScene", sceneName);
            vars.SetValue("$lastDoor", doorName);
            Save();
            transitioning = false;
        }

        private void SpawnPlayer(string doorName)
        {
            // An empty door name picks the first door flagged defaultDoor; otherwise the name must
            // match exactly. With no such door, playerInst is left as it was.
            Door door = FindObjectsByType<Door>(FindObjectsSortMode.None)
                .FirstOrDefault(d => doorName == "" ? d.defaultDoor : d.doorName == doorName);
            if (door != null)
                playerInst = door.SpawnPlayerAtDoor(sharedData.playerCharacter).GetComponent<Chara>();
        }

        /// <summary>
        /// The scene a restored save loads (MainMenu.ContinueFile) gets the player at the saved door.
        /// </summary>
        private void SpawnAfterContinue(Scene scene, LoadSceneMode mode)
        {
            // Unsubscribes first, so only the first scene loaded after RestoreSave places the
            // player.
            SceneManager.sceneLoaded -= SpawnAfterContinue;
            dialogueRunner.VariableStorage.TryGetValue("$lastDoor", out string door);
            // A save without $lastDoor falls back to the default door.
            SpawnPlayer(door ?? "");
        }

        public void RegisterScene(SpecialSceneStuff scene)
        {
            currentScene = scene;
            // An unknown track name leaves clip null, and that null is what LoadMusic receives.
            sharedData.musicTracks.TryGetValue(scene.music, out AudioClip clip);
            musicPlayer.LoadMusic(clip, scene.muffleAudio);
            ui.hud.gameObject.SetActive(!scene.disableHUD);
        }

        /// <summary>
        /// Runs one of the current scene's named special actions.
        /// </summary>
        [YarnCommand("specialAction")]
        public static void SpecialAction(string actionName)
        {
            // Needs a registered scene and an action with this exact name; First throws when none
            // matches.
            instance.currentScene.specialActions.First(a => a.name == actionName).actionEvent.Invoke();
        }

        #endregion

        #region Save data

        public void SetPlayerName(string name)
        {
            playerName = name;
            // Mirrored into the dialogue variables so scripts can use it and Save writes it.
            dialogueRunner.VariableStorage.SetValue("$playerName", name);
        }

        public void ResetData()
        {
            playerData = new PlayerData();
            playerName = "";
            inParty = new List<CharacterProfile>();
            money = 0;
            playTime = 0;
            chosenCharacterOptions = null;
            // With no checkpoint, a later Respawn falls back to the last recorded scene and door.
            checkpointScene = null;
            currentScene = null;
            dialogueRunner.VariableStorage.Clear();
            if (ui.menus.IsOpen())
                ui.menus.Close(true);
            // Clears only the manual block; doingSpecialAction is not touched.
            SetBlock(false);
        }

        private void Save()
        {
            // No file has been chosen, so nothing is written.
            if (saveLocation == null)
                return;
            var (floats, strings, bools) = dialogueRunner.VariableStorage.GetAllVariables();
            // The field is used only when dialogue never stored a name, so a stored $playerName
            // wins.
            if (!strings.ContainsKey("$playerName"))
                strings["$playerName"] = playerName;
            // Party members are saved as their keys in sharedData.characters, found by reverse
            // lookup; a profile not listed there makes First throw.
            var data = new DataStorage
            {
                floats = floats.Select(x => new FloatVar { key = x.Key, val = x.Value }).ToArray(),
                bools = bools.Select(x => new BoolVar { key = x.Key, val = x.Value }).ToArray(),
                strings = strings.Select(x => new StringVar { key = x.Key, val = x.Value }).ToArray(),
                totalTimePlayed = System.TimeSpan.FromSeconds(playTime),
                playerAppearance = chosenCharacterOptions,
                inventory = playerData.inventory,
                partyMembers = inParty.Select(p => sharedData.characters.First(x => x.Value == p).Key).ToList(),
                questLog = playerData.questLog,
                biosUnlocked = playerData.biosUnlocked
            };
            // Makes the save folder when it is missing and does nothing when it already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(saveLocation));
            File.WriteAllText(saveLocation, JsonUtility.ToJson(data));
        }

        public void RestoreSave()
        {
            // Reads the whole file at once. Each variable array becomes a dictionary again, and
            // ToDictionary throws on a repeated key.
            var data = JsonUtility.FromJson<DataStorage>(File.ReadAllText(saveLocation));
            dialogueRunner.VariableStorage.SetAllVariables(
                data.floats.ToDictionary(x => x.key, x => x.val),
                data.strings.ToDictionary(x => x.key, x => x.val),
                data.bools.ToDictionary(x => x.key, x => x.val));
            // A null stored name becomes an empty string.
            playerName = data.strings.FirstOrDefault(x => x.key == "$playerName").val ?? "";
            // Money lives in the $money float and is truncated, so 12.9 becomes 12.
            money = (int)data.floats.FirstOrDefault(x => x.key == "$money").val;
            playTime = (float)data.totalTimePlayed.TotalSeconds;
            chosenCharacterOptions = data.playerAppearance;
            // ItemInstance.item is not serialized, so each instance is linked to its item again by
            // its key.
            foreach (var i in data.inventory)
                i.item = sharedData.items[i.key];
            // The player data is replaced, not merged, so items and quests from the previous
            // session are dropped.
            playerData = new PlayerData
            {
                inventory = data.inventory,
                questLog = data.questLog,
                biosUnlocked = data.biosUnlocked
            };
            // Party keys are mapped back to profiles in their saved order.
            inParty = data.partyMembers.Select(k => sharedData.characters[k]).ToList();
            // Must come before the scene load that follows, so the handler sees that load and
            // spawns the player in it.
            SceneManager.sceneLoaded += SpawnAfterContinue;
        }

        #endregion

        #region Switches and flags

        public void RegisterSwitch(PersistentSwitch s)
        {
            switches.Add(s);
        }

        public void SetBool(string variable, bool value)
        {
            // Names are accepted with or without the dollar sign: "doorOpen" is stored as
            // "$doorOpen".
            if (!variable.StartsWith('$'))
                variable = "$" + variable;
            dialogueRunner.VariableStorage.SetValue(variable, value);
            // Destroyed switches compare equal to null in Unity and are dropped here.
            switches.RemoveAll(s => s == null);
            // Iterates a copy, so a TrySwitch that changes the list cannot break the loop.
            foreach (var s in switches.ToList())
                s.TrySwitch(false);
        }

        #endregion

        #region Player control and time

        public void SetBlock(bool blocked)
        {
            this.blocked = blocked;
        }

        public bool GetBlock()
        {
            // Control is blocked when either the manual block or a special action is active.
            return blocked || doingSpecialAction;
        }

        public static IEnumerator StopTime()
        {
            // The music changes first, then the caller waits until the time scale reaches its
            // target.
            instance.musicPlayer.StopTime();
            yield return TweenTime(0).WaitForCompletion();
        }

        public static IEnumerator StartTime()
        {
            instance.musicPlayer.StartTime();
            yield return TweenTime(1).WaitForCompletion();
        }

        /// <summary>
        /// Eases the time scale over the same 0.4 seconds of real time the music's pitch takes.
        /// </summary>
        private static Tween TweenTime(float scale)
        {
            // Killing the previous tween stops a StartTime and a StopTime in quick succession from
            // fighting over the time scale.
            timeTween?.Kill();
            // SetUpdate(true) drives the tween with unscaled time; on scaled time, a tween
            // lowering the scale would slow itself down as it ran.
            return timeTween = DOTween.To(() => Time.timeScale, x => Time.timeScale = x, scale, 0.4f).SetUpdate(true);
        }

        /// <summary>
        /// Only presents the reward; the chest adds the money itself once its cutscene ends.
        /// </summary>
        public static void GetMoney(int amount)
        {
            instance.ui.SetMoney(true);
        }

        public bool GetItem(Item item)
        {
            // A null item counts as received.
            if (item == null)
                return true;
            // The item's key is found by reverse lookup in sharedData.items, and an unlisted item
            // gets the default key. RestoreSave uses this key to link the item again.
            var key = sharedData.items.FirstOrDefault(x => x.Value == item).Key;
            return playerData.AddItem(new ItemInstance(item) { key = key });
        }

        /// <summary>
        /// The respawn point: the current scene with this door, and the party as it is now.
        /// </summary>
        public static void Checkpoint(string doorName)
        {
            instance.checkpointScene = SceneManager.GetActiveScene().name;
            instance.checkpointDoor = doorName;
            // A copy, so later party changes leave the snapshot as it was.
            instance.checkpointParty = instance.inParty.ToList();
        }

        /// <summary>
        /// Brings the player back at the checkpoint, or at the last door used when there is none,
        /// then lets the death timeline reopen on the new player.
        /// </summary>
        public void Respawn()
        {
            StartCoroutine(RespawnRoutine());
        }

        private IEnumerator RespawnRoutine()
        {
            string scene = checkpointScene, door = checkpointDoor;
            if (scene == null)
            {
                // Without a checkpoint, the scene and door recorded by the last transition are
                // used.
                dialogueRunner.VariableStorage.TryGetValue("$lastScene", out scene);
                dialogueRunner.VariableStorage.TryGetValue("$lastDoor", out door);
            }
            else
            {
                // Copied again so the checkpoint stays intact for a later death.
                inParty = checkpointParty.ToList();
            }
            // Waits for the whole transition, including the player spawn, before reopening. A
            // missing door becomes the default door.
            yield return SceneTransition(scene, door ?? "");
            deathTimeline.StartReopen();
        }

        #endregion

        #region Characters and camera

        public Chara FindCharacter(string name)
        {
            // The name "player" always returns playerInst, even when a character carries that
            // name.
            if (name == "player")
                return playerInst;
            // Names are upper case on screen; a script may write them in any case ("Bob: ...").
            return FindObjectsByType<Chara>(FindObjectsSortMode.None).FirstOrDefault(c => string.Equals(c.charaName, name, System.StringComparison.OrdinalIgnoreCase));
        }

        public static string CharaName(string key)
        {
            return instance.sharedData.characters[key].charaName;
        }

        public void TryUnlockBio(string charaName)
        {
            // A bio already unlocked is not added twice.
            if (!playerData.biosUnlocked.Contains(charaName))
                playerData.biosUnlocked.Add(charaName);
        }

        public static void LeaveParty(string charaName)
        {
            // Removes every party profile with that name; an unknown name changes nothing.
            instance.inParty.RemoveAll(p => p.charaName == charaName);
        }

        public bool InParty(CharacterProfile profile)
        {
            return inParty.Contains(profile);
        }

        public bool PresentOutsideParty(CharacterProfile profile)
        {
            // Scans every Chara in the loaded scenes, so each call costs a full search.
            return !InParty(profile) && FindObjectsByType<Chara>(FindObjectsSortMode.None).Any(c => c.profile == profile);
        }

        public bool Absent(CharacterProfile profile)
        {
            // Together with InParty and PresentOutsideParty, this sorts each profile into exactly
            // one of three cases.
            return !InParty(profile) && !PresentOutsideParty(profile);
        }

        /// <summary>
        /// Turns the character about the vertical axis to face the point.
        /// </summary>
        public static void LookDirection(string charaName, Vector3 worldPos)
        {
            // FindCharacter returns null for an unknown name, which throws here; LookChara checks
            // both names first.
            Transform t = instance.FindCharacter(charaName).transform;
            Vector3 dir = worldPos - t.position;
            // Height is ignored so the character only turns about the vertical axis.
            dir.y = 0;
            // A point directly above, below or at the character has no horizontal direction, so
            // the rotation is left alone.
            if (dir != Vector3.zero)
                t.rotation = Quaternion.LookRotation(dir);
        }

        public static void LookChara(string looker, string target)
        {
            Chara t = instance.FindCharacter(target);
            if (t != null && instance.FindCharacter(looker) != null)
                LookDirection(looker, t.transform.position);
        }

        /// <summary>
        /// Walks the character to the destination at speed while its own control is blocked. With
        /// wait off the walk goes on and this returns at once.
        /// </summary>
        public static IEnumerator MoveChara(string charaName, GameObject destination, float speed, bool wait)
        {
            // Started on the manager, so the walk finishes even when the caller does not wait.
            Coroutine walk = instance.StartCoroutine(instance.Walk(instance.FindCharacter(charaName), destination.transform.position, speed));
            if (wait)
                yield return walk;
        }

        private IEnumerator Walk(Chara chara, Vector3 destination, float speed)
        {
            // Blocks under this manager's key, and the same key releases the block at the end.
            chara.SetBlock(this, true);
            // The target is moved to the character's height, so the walk stays flat and can end
            // exactly on it.
            destination.y = chara.transform.position.y;
            while (chara.transform.position != destination)
            {
                // The player is passed as "player" because FindCharacter resolves that name to
                // playerInst.
                LookDirection(chara == playerInst ? "player" : chara.charaName, destination);
                // MoveTowards never overshoots and lands exactly on the target, which ends the
                // loop. At speed 2 and 0.02 s per frame, a step is 0.04 units. Scaled time is
                // used, so walks pause while time is stopped.
                chara.transform.position = Vector3.MoveTowards(chara.transform.position, destination, speed * Time.deltaTime);
                yield return null;
            }
            chara.SetBlock(this, false);
        }

        /// <summary>
        /// A close-up on the target, or on the player when there is none (narration).
        /// </summary>
        public void CloseUp(GameObject target)
        {
            // Without a target the camera frames the player, so playerInst must exist.
            Transform t = target != null ? target.transform : playerInst.transform;
            closeUpCam.Follow = t;
            closeUpCam.LookAt = t;
            // One above the gameplay camera so the close-up takes over; with the gameplay camera
            // at 10, it becomes 11.
            closeUpCam.Priority = mainVirtualCam.Priority + 1;
        }

        public void CancelCloseUp()
        {
            // One below the gameplay camera, for example 9, so the view returns to gameplay.
            closeUpCam.Priority = mainVirtualCam.Priority - 1;
        }

        /// <summary>
        /// Cuts to a virtual camera and waits out the blend. A hold of zero or more goes back to the
        /// gameplay camera after it; a negative hold stays until CameraDefault.
        /// </summary>
        public static IEnumerator CameraTo(GameObject virtualCam, float blend, float hold)
        {
            instance.cutCam = virtualCam.GetComponent<CinemachineVirtualCameraBase>();
            // Two above the gameplay camera, so a cut also outranks an active close-up, which sits
            // one above.
            instance.cutCam.Priority = instance.mainVirtualCam.Priority + 2;
            // WaitForSeconds uses scaled time, so this wait stretches or stalls while time is
            // slowed or stopped.
            yield return new WaitForSeconds(blend);
            // A hold of 0 returns as soon as the blend ends, and the way back takes another blend
            // of the same length.
            if (hold >= 0)
            {
                yield return new WaitForSeconds(hold);
                yield return CameraDefault(blend);
            }
        }

        public static IEnumerator CameraDefault(float blend)
        {
            // With no cut active, no priority changes, but the wait still happens.
            if (instance.cutCam != null)
                instance.cutCam.Priority = instance.mainVirtualCam.Priority - 1;
            instance.cutCam = null;
            yield return new WaitForSeconds(blend);
        }

        #endregion
    }
}
