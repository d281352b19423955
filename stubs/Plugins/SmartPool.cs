// Stand-in for the SmartPool asset-store plug-in: a pool of inactive clones of one prefab, found by the prefab's name.
using System.Collections.Generic;
using UnityEngine;

public class SmartPool : MonoBehaviour
{
    public GameObject prefab;
    public int size = 10;
    readonly List<GameObject> stock = new List<GameObject>();
    readonly List<GameObject> items = new List<GameObject>();

    public int InStock
    {
        get
        {
            stock.RemoveAll(go => go == null);
            return stock.Count;
        }
    }

    // Fills the stock up to size with inactive clones named as the prefab; their Awake waits for Spawn.
    public void Prepare()
    {
        if (prefab == null)
        {
            Debug.LogError("SmartPool " + name + " has no prefab");
            return;
        }
        bool wasActive = prefab.activeSelf;
        prefab.SetActive(false);
        while (InStock < size)
        {
            var item = Instantiate(prefab, transform);
            item.name = prefab.name;
            items.Add(item);
            stock.Add(item);
        }
        prefab.SetActive(wasActive);
    }

    public static SmartPool GetPoolByName(string poolName)
    {
        foreach (var pool in AllPools())
            if (pool.prefab != null && pool.prefab.name == poolName) return pool;
        return null;
    }

    public static GameObject Spawn(string poolName)
    {
        var pool = GetPoolByName(poolName);
        if (pool == null)
        {
            Debug.LogError("SmartPool: no pool for " + poolName);
            return null;
        }
        if (pool.InStock == 0) return null;
        var item = pool.stock[0];
        pool.stock.RemoveAt(0);
        item.SetActive(true);
        return item;
    }

    // Puts a spawned item back under its pool, inactive and at the prefab's local pose; others are destroyed.
    public static void Despawn(GameObject item)
    {
        if (item == null) return;
        foreach (var pool in AllPools())
            if (pool.items.Contains(item))
            {
                if (pool.stock.Contains(item)) return;
                item.SetActive(false);
                item.transform.SetParent(pool.transform, false);
                var source = pool.prefab != null ? pool.prefab.transform : null;
                if (source != null)
                {
                    item.transform.localPosition = source.localPosition;
                    item.transform.localRotation = source.localRotation;
                    item.transform.localScale = source.localScale;
                }
                pool.stock.Add(item);
                return;
            }
        Destroy(item);
    }

    static IEnumerable<SmartPool> AllPools()
    {
        foreach (var go in World.Current.Objects)
            foreach (var pool in go.GetComponents<SmartPool>())
                if (pool != null) yield return pool;
    }
}
