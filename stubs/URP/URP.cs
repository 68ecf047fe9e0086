// Stand-in for the Universal Render Pipeline (UnityEngine.Rendering.Universal): assets and features keep their values.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering.Universal
{
    /// <summary>
    /// Only the default layer is defined here, while URP's enum also has Nothing, LightLayer1 to
    /// LightLayer7 and Everything.
    /// </summary>
    public enum LightLayerEnum { LightLayerDefault = 1 }

    public class UniversalRenderPipelineAsset : ScriptableObject
    {
        // Non-public like Unity's; UniversalRenderPipelineAssetExtensions reads it by reflection (a test sets it the same way).
        [SerializeField] internal ScriptableRendererData[] m_RendererDataList = new ScriptableRendererData[0];
    }

    public class ScriptableRendererData : ScriptableObject
    {
        [SerializeField] List<ScriptableRendererFeature> m_RendererFeatures = new List<ScriptableRendererFeature>();
        public List<ScriptableRendererFeature> rendererFeatures => m_RendererFeatures;
    }

    public class UniversalRendererData : ScriptableRendererData { }

    /// <summary>
    /// URP's feature also declares abstract Create and AddRenderPasses that subclasses must
    /// override; this stub asks for neither, so a feature here only keeps its active flag.
    /// </summary>
    public abstract class ScriptableRendererFeature : ScriptableObject
    {
        [SerializeField] bool m_Active = true;
        public bool isActive => m_Active;
        public void SetActive(bool active) => m_Active = active;
    }

    public class FullScreenPassRendererFeature : ScriptableRendererFeature
    {
        public Material passMaterial;
    }

    public class DecalProjector : Behaviour
    {
        public Vector3 size = Vector3.one;
    }

    public class DepthOfField : VolumeComponent
    {
        public MinFloatParameter focusDistance = new MinFloatParameter(10f, 0.1f);
        public ClampedFloatParameter focalLength = new ClampedFloatParameter(50f, 1f, 300f);
    }
}
