// Stands in for Unity's AssetBundleManager sample (AssetBundles): nothing is downloaded; the manifest
// operation holds nothing and each asset load finishes at once with a blank AudioClip named after the asset
// (the only kind the game loads from bundles; any other type loads as missing, null).
using System;
using System.Collections;
using UnityEngine;

namespace AssetBundles
{
    public class AssetBundleLoadAssetOperation : IEnumerator
    {
        readonly UnityEngine.Object asset;
        public AssetBundleLoadAssetOperation(UnityEngine.Object asset) { this.asset = asset; }
        public object Current { get { return null; } }
        public bool MoveNext() { return false; }
        public void Reset() { }
        public T GetAsset<T>() where T : UnityEngine.Object { return asset as T; }
    }

    public class AssetBundleLoadManifestOperation : AssetBundleLoadAssetOperation
    {
        public AssetBundleLoadManifestOperation() : base(null) { }
    }

    public static class AssetBundleManager
    {
        public static string BaseDownloadingURL { get; private set; }

        public static void SetSourceAssetBundleURL(string url) { BaseDownloadingURL = url; }

        public static AssetBundleLoadManifestOperation Initialize() { return new AssetBundleLoadManifestOperation(); }

        public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
        {
            return new AssetBundleLoadAssetOperation(type == typeof(AudioClip) ? new AudioClip { name = assetName } : null);
        }
    }
}
