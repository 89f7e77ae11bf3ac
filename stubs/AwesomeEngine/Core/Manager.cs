// Stand-in for AwesomeEngine's manager base (the maker's engine layer on Unity): a scene singleton whose
// Instance is the live manager assignable to T, found even before it wakes.
using System.Collections.Generic;
using UnityEngine;

namespace AwesomeEngine.Core.Managers
{
    public abstract class Manager<T> : MonoBehaviour where T : MonoBehaviour
    {
        protected Manager() { ManagerRegistry.All.Add(this); }

        /// <summary>The live manager assignable to T: an active one first.</summary>
        public static T Instance
        {
            get
            {
                ManagerRegistry.All.RemoveAll(m => m == null);
                T found = null;
                foreach (MonoBehaviour m in ManagerRegistry.All)
                {
                    T candidate = m as T;
                    if (candidate == null) continue;
                    if (candidate.gameObject.activeInHierarchy) return candidate;
                    if (found == null) found = candidate;
                }
                return found;
            }
        }

        /// <summary>Kept across level loads; a copy in a scene loaded later removes itself.</summary>
        public bool PersistAcrossScenes;

        private void Awake()
        {
            if (PersistAcrossScenes)
            {
                foreach (MonoBehaviour m in ManagerRegistry.All)
                    if (m != this && m != null && m.GetType() == GetType() && ((Manager<T>)m).PersistAcrossScenes)
                    {
                        gameObject.SetActive(false);
                        Destroy(gameObject);
                        return;
                    }
                DontDestroyOnLoad(gameObject);
            }
            AwakeManager();
        }

        private void Update() { UpdateManager(); }
        private void OnLevelWasLoaded(int level) { OnSceneChanged(); }

        protected virtual void AwakeManager() { }
        protected virtual void UpdateManager() { }
        public virtual void OnSceneChanged() { }

        /// <summary>The child of that name, created when it is missing.</summary>
        protected Transform VerifyTransformChild(Transform parent, string name)
        {
            Transform child = parent.Find(name);
            if (child == null)
            {
                child = new GameObject(name).transform;
                child.parent = parent;
                child.localPosition = Vector3.zero;
                child.localRotation = Quaternion.identity;
                child.localScale = Vector3.one;
            }
            return child;
        }
    }

    internal static class ManagerRegistry
    {
        internal static readonly List<MonoBehaviour> All = new List<MonoBehaviour>();
    }
}
