/*
 * An extension method that reads the asset's non-public renderer data list through reflection and
 * deactivates the first renderer feature of type T. It returns that feature, or null when the
 * field, the list or a matching feature is missing.
 */
using UnityEngine.Rendering.Universal;

public static class UniversalRenderPipelineAssetExtensions
{
    public static ScriptableRendererFeature DisableRenderFeature<T>(this UniversalRenderPipelineAsset asset) where T : ScriptableRendererFeature
    {
        var type = asset.GetType();
        var fieldInfo = type.GetField("m_RendererDataList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        if (fieldInfo == null)
            return default;


        var rendererList = fieldInfo.GetValue(asset) as ScriptableRendererData[];
        if (rendererList == null || rendererList.Length == 0)
            return default;

        foreach (var rendererData in rendererList)
        {
            foreach (var rendererFeature in rendererData.rendererFeatures)
            {
                // Only the first match across all renderers is disabled; any later matches stay
                // active.
                if (rendererFeature is T)
                {
                    rendererFeature.SetActive(false);
                    return rendererFeature;
                }
            }
        }

        return default;
    }
}
