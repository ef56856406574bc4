// Stand-in for the Addressables package (UnityEngine.AddressableAssets, UnityEngine.ResourceManagement): loads finish at once with Resources' blank placeholder; handles can be yielded.
using System;
using System.Collections;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    // the shared state behind the copies of a handle
    internal sealed class Operation
    {
        public object result;
        public bool done;
        public bool released;
        public AsyncOperationStatus status;
        public Exception exception;
        public event Action<Operation> completed;

        public void Complete(object value, Exception error)
        {
            result = value;
            exception = error;
            status = error == null && value != null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
            done = true;
            Action<Operation> handlers = completed;
            completed = null;
            handlers?.Invoke(this);
        }
    }

    public struct AsyncOperationHandle : IEnumerator
    {
        internal readonly Operation m_operation;

        internal AsyncOperationHandle(Operation operation)
        {
            m_operation = operation;
        }

        public bool IsValid()
        {
            return m_operation != null && !m_operation.released;
        }

        Operation Checked
        {
            get
            {
                if (!IsValid())
                    throw new Exception("Attempting to use an invalid operation handle");
                return m_operation;
            }
        }

        public bool IsDone => IsValid() && m_operation.done;
        public AsyncOperationStatus Status => Checked.status;
        public object Result => Checked.result;

        public object WaitForCompletion()
        {
            return Checked.result;
        }

        public AsyncOperationHandle<T> Convert<T>()
        {
            return new AsyncOperationHandle<T>(m_operation);
        }

        object IEnumerator.Current => null;

        bool IEnumerator.MoveNext()
        {
            return IsValid() && !m_operation.done;
        }

        void IEnumerator.Reset()
        {
        }
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        internal readonly Operation m_operation;

        internal AsyncOperationHandle(Operation operation)
        {
            m_operation = operation;
        }

        public bool IsValid()
        {
            return m_operation != null && !m_operation.released;
        }

        Operation Checked
        {
            get
            {
                if (!IsValid())
                    throw new Exception("Attempting to use an invalid operation handle");
                return m_operation;
            }
        }

        public bool IsDone => IsValid() && m_operation.done;
        public AsyncOperationStatus Status => Checked.status;
        public TObject Result => Checked.result is TObject value ? value : default;

        public TObject WaitForCompletion()
        {
            return Result;
        }

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle)
        {
            return new AsyncOperationHandle(handle.m_operation);
        }

        object IEnumerator.Current => null;

        bool IEnumerator.MoveNext()
        {
            return IsValid() && !m_operation.done;
        }

        void IEnumerator.Reset()
        {
        }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance
    {
        internal SceneInstance(Scene scene)
        {
            Scene = scene;
        }

        public Scene Scene { get; }
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        static AsyncOperationHandle<T> Done<T>(object value, Exception error = null)
        {
            var operation = new Operation();
            operation.Complete(value, error);
            return new AsyncOperationHandle<T>(operation);
        }

        static Object Load(object key, Type type)
        {
            return Resources.Load(key?.ToString(), type);
        }

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            Object asset = Load(key, typeof(TObject));
            return Done<TObject>(asset, asset == null ? new Exception($"Invalid key: {key}") : null);
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false)
        {
            var prefab = (GameObject)Load(key, typeof(GameObject));
            if (prefab == null)
                return Done<GameObject>(null, new Exception($"Invalid key: {key}"));
            return Done<GameObject>(Object.Instantiate(prefab, parent, instantiateInWorldSpace));
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Vector3 position, Quaternion rotation, Transform parent = null)
        {
            var prefab = (GameObject)Load(key, typeof(GameObject));
            if (prefab == null)
                return Done<GameObject>(null, new Exception($"Invalid key: {key}"));
            return Done<GameObject>(Object.Instantiate(prefab, position, rotation, parent));
        }

        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true)
        {
            string name = System.IO.Path.GetFileNameWithoutExtension(key?.ToString() ?? string.Empty);
            SceneManager.LoadScene(name, loadMode);
            return Done<SceneInstance>(new SceneInstance(SceneManager.GetSceneByName(name)));
        }

        public static void Release(AsyncOperationHandle handle)
        {
            if (handle.m_operation != null)
                handle.m_operation.released = true;
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
            if (handle.m_operation != null)
                handle.m_operation.released = true;
        }

        public static void Release<TObject>(TObject obj)
        {
        }
    }
}
