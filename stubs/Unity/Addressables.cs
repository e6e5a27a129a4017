// Stand-in for the Unity engine's Addressables (UnityEngine.AddressableAssets, UnityEngine.ResourceManagement):
// assets are registered in code by the game stand-in, and every load completes at once.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        private static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();

        /// <summary>The stand-in's own: the game's content build registers its assets here.</summary>
        public static void RegisterAsset(string address, Object asset) => Assets[address] = asset;

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object
            => Assets.TryGetValue(key as string ?? "", out Object asset) && asset is T result
                ? new AsyncOperationHandle<T>(AsyncOperationStatus.Succeeded, result, null)
                : new AsyncOperationHandle<T>(AsyncOperationStatus.Failed, null, new Exception($"InvalidKeyException: no asset of type {typeof(T).Name} at '{key}'."));
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    public sealed class AsyncOperationHandle<TObject>
    {
        internal AsyncOperationHandle(AsyncOperationStatus status, TObject result, Exception exception)
        {
            Status = status;
            Result = result;
            OperationException = exception;
        }

        public AsyncOperationStatus Status { get; }
        public TObject Result { get; }
        public Exception OperationException { get; }

        /// <summary>The operation is already done, so a handler runs as it is added.</summary>
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add => value(this);
            remove { }
        }
    }
}
