// Stand-in for Addressables (UnityEngine.AddressableAssets): assets and scenes come from the host's registry (Engine.RegisterAsset/RegisterScene).
using System;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.AddressableAssets
{
    // The key is the asset key given to Engine.RegisterAsset, or the scene name given to Engine.RegisterScene.
    [Serializable]
    public class AssetReference
    {
        [SerializeField] string m_AssetGUID;
        public AssetReference(string guid) => m_AssetGUID = guid;
        public object RuntimeKey => m_AssetGUID;
        public AsyncOperationHandle<T> LoadAssetAsync<T>() => Addressables.LoadAssetAsync<T>(RuntimeKey);
    }

    [Serializable]
    public class AssetReferenceGameObject : AssetReference
    {
        public AssetReferenceGameObject(string guid) : base(guid) { }
    }

    public static class Addressables
    {
        // Host: how far a download has come (0..1). A download finishes at the end of the first frame it reads 1 or more;
        // the default 1 means everything is already cached.
        public static float downloadProgress = 1;
        static Addressables() => Engine.onReset += () => downloadProgress = 1;

        static string Key(object key) => (key is AssetReference r ? r.RuntimeKey : key)?.ToString();

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key)
        {
            string k = Key(key);
            var op = new Op();
            op.finish = () =>
            {
                bool ok = k != null && Engine.assets.TryGetValue(k, out var a) && a is T;
                if (!ok) Debug.LogError($"InvalidKeyException: No Location found for Key={k}, Type={typeof(T)}");
                op.Complete(ok ? Engine.assets[k] : null, ok);
            };
            Op.pending.Add(op);
            return new AsyncOperationHandle<T>(op);
        }

        // Queued like SceneManager.LoadSceneAsync: the scene is built at the end of the frame.
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key)
        {
            var op = new Op();
            var load = new AsyncOperation();
            load.completed += _ => op.Complete(new SceneInstance { Scene = SceneManager.GetActiveScene() }, true);
            Engine.sceneLoads.Add((Key(key), load));
            return new AsyncOperationHandle<SceneInstance>(op);
        }

        public static AsyncOperationHandle DownloadDependenciesAsync(object key)
        {
            var op = new Op { ready = () => downloadProgress >= 1 };
            op.finish = () => op.Complete(null, true);
            Op.pending.Add(op);
            return new AsyncOperationHandle(op);
        }

        public static void Release(AsyncOperationHandle handle) => handle.Release();
    }
}
