/*
 * When no GameManager instance exists yet, loads the GameManager prefab through Addressables,
 * instantiates it and seeds its player name and party from the inspector test values.
 */
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace LORMEZA
{
    public class GameManagerLoader : MonoBehaviour
    {
        [SerializeField] private AssetReferenceGameObject gameManager;
        public string testName;
        public CharacterProfile[] testParty;

        private void Awake()
        {
            // Skipping the load when an instance exists keeps a second manager from being created.
            if (GameManager.instance == null)
            {
                var handle = gameManager.LoadAssetAsync<GameObject>();
                handle.Completed += x =>
                {
                    var man = Instantiate(x.Result).GetComponent<GameManager>();
                    man.playerName = testName;
                    man.inParty = testParty.ToList();
                };
                // Blocking on the handle makes the load synchronous, so the manager is created
                // within this Awake.
                handle.WaitForCompletion();
            }
        }


    }
}
