/*
 * Drives a full-screen URP render pass that centres on the player. The renderer feature whose name
 * equals featureName is switched on in Start and off in OnDestroy. While a player instance exists,
 * its material's _Center vector is set each frame to the player's viewport position. Nothing
 * happens when no feature matches.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace LORMEZA
{
    public class CircleMaskController : MonoBehaviour
    {
        [SerializeField] private UniversalRendererData rendererData;
        [SerializeField] private string featureName;

        private void Start()
        {
            if (TryGetFeature(out ScriptableRendererFeature feature))
            {
                feature.SetActive(true);
            }
        }

        void Update()
        {
            if (GameManager.instance.playerInst != null)
            {
                UpdateCenter();
            }
        }

        bool TryGetFeature(out ScriptableRendererFeature feature)
        {
            // Features are matched by name and searched again on every call; with duplicate names
            // the first in list order wins.
            feature = rendererData.rendererFeatures.Where(f => f.name == featureName).FirstOrDefault();
            return feature != null;
        }

        void UpdateCenter()
        {
            if (TryGetFeature(out ScriptableRendererFeature feature))
            {
                // Viewport coordinates run from 0 to 1 from the bottom-left of the camera output,
                // so a centred player gives (0.5, 0.5, z), where z is the distance from the
                // camera.
                Vector3 screenPos = GameManager.instance.cineBrain.OutputCamera.WorldToViewportPoint(GameManager.instance.playerInst.transform.position);
                
                FullScreenPassRendererFeature fsFeature = feature as FullScreenPassRendererFeature;
                fsFeature.passMaterial.SetVector("_Center", screenPos);
            }
        }

        private void OnDestroy()
        {
            if (TryGetFeature(out ScriptableRendererFeature feature))
            {
                feature.SetActive(false);
            }
        }
    }
}
