// Stand-in for AwesomeEngine's object pool: inactive instances of registered prefabs, handed out and taken back.
using System.Collections.Generic;
using AwesomeEngine.Core.Managers;
using UnityEngine;

namespace AwesomeEngine.Core.Pooling
{
    public class PoolingManager : Manager<PoolingManager>
    {
        private readonly Dictionary<GameObject, Stack<GameObject>> pools = new Dictionary<GameObject, Stack<GameObject>>();
        private readonly Dictionary<GameObject, GameObject> prefabsByInstance = new Dictionary<GameObject, GameObject>();

        public bool ContainsPrefab(GameObject prefab)
        {
            return pools.ContainsKey(prefab);
        }

        public void RegisterPrefab(GameObject prefab, uint count, bool log = true)
        {
            if (!pools.ContainsKey(prefab))
                pools[prefab] = new Stack<GameObject>();

            for (uint i = 0; i < count; i++)
                Dispose(CreateInstance(prefab));

            if (log)
                Debug.Log("Pooled " + count + " instances of " + prefab.name + ".");
        }

        public GameObject GetInstance(GameObject prefab)
        {
            Stack<GameObject> pool;
            if (!pools.TryGetValue(prefab, out pool))
                pools[prefab] = pool = new Stack<GameObject>();

            GameObject instance = pool.Count > 0 ? pool.Pop() : CreateInstance(prefab);
            instance.SetActive(true);
            return instance;
        }

        public void Dispose(GameObject instance)
        {
            GameObject prefab;
            if (!prefabsByInstance.TryGetValue(instance, out prefab))
            {
                Destroy(instance);
                return;
            }

            instance.SetActive(false);
            instance.transform.parent = transform;
            pools[prefab].Push(instance);
        }

        private GameObject CreateInstance(GameObject prefab)
        {
            GameObject instance = (GameObject)Instantiate(prefab);
            prefabsByInstance[instance] = prefab;
            return instance;
        }
    }
}
