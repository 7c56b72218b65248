// Stand-in for Unity's Addressables (UnityEngine.AddressableAssets): a catalogue of assets by key
// (Register is the stand-in's, for the game's set-up); loads complete at once.
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        static readonly Dictionary<object, Object> Catalogue = new Dictionary<object, Object>();

        public static void Register(object key, Object asset) { Catalogue[key] = asset; }

        // Unknown keys (or an asset of another type) give a null Result.
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            if (key is AssetReference reference) key = reference.RuntimeKey;
            Object asset = null;
            if (key != null) Catalogue.TryGetValue(key, out asset);
            return new AsyncOperationHandle<TObject>(asset is TObject t ? t : default(TObject));
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) { handle.Release(); }
    }

    // A reference to an asset by its GUID, the catalogue key.
    public class AssetReference
    {
        readonly string _guid;

        public AssetReference(string guid) { _guid = guid ?? ""; }

        public virtual object RuntimeKey { get { return _guid; } }
        public virtual bool RuntimeKeyIsValid() { return _guid.Length > 0; }
    }

    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid) { }
    }

    public class AssetReferenceGameObject : AssetReferenceT<GameObject>
    {
        public AssetReferenceGameObject(string guid) : base(guid) { }
    }
}
