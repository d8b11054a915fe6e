/*
 * Keeps a stack of inactive LevelBackground objects that survives scene loads. It prefills
 * poolSize of them and grows by poolExpansionSize whenever Spawn finds the stack empty. Every
 * created instance's ID is recorded in levelInstances.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelBackgroundPool : MonoBehaviour
{
    public static LevelBackgroundPool instance;
    public Transform selfTransform;
    public Stack<LevelBackground> pool { get; private set; }
    public int poolSize;
    public int poolExpansionSize;
    public GameObject prefab;
    private int totalBackgrounds;
    public int[] levelInstances;
    public bool initComplete;

    private void Awake()
    {
        // A repeated Awake on an already initialized pool does nothing, and any other copy
        // destroys itself.
        if (initComplete) return;

        if (instance == null)
            instance = this;
        else
        {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);

        selfTransform = transform;
        Initialize();

        initComplete = true;
    }

    void Initialize()
    {
        pool = new Stack<LevelBackground>(poolSize);
        AllocatePoolObjects();
    }

    void AllocatePoolObjects()
    {
        // The ID array starts at twice the initial size and grows when the pool expands past it.
        levelInstances = new int[poolSize * 2];
        for (int i = 0; i < poolSize; i++)
        {
            var go = Instantiate(prefab) as GameObject;
            go.name = prefab.name;
            var component = go.GetComponent<LevelBackground>();
            // EarlyAwake must run before reparenting, because it is what assigns selfTransform.
            component.EarlyAwake();
            component.selfTransform.SetParent(selfTransform);
            levelInstances[totalBackgrounds++] = component.GetInstanceID();
            go.SetActive(false);
            pool.Push(component);
        }
    }

    public LevelBackground Spawn()
    {
        if (pool.Count == 0)
        {
            // The ID array grows only when needed, and to exactly the new total. With poolSize 4
            // there are 8 slots; a first expansion of 3 reaches 7 and fits, and a second needs 10,
            // so the array is resized to 10.
            if (totalBackgrounds + poolExpansionSize > levelInstances.Length)
                System.Array.Resize(ref levelInstances, totalBackgrounds + poolExpansionSize);
            // poolExpansionSize must be above zero, or the Pop below runs on an empty stack and
            // throws.
            for (int i = 0; i < poolExpansionSize; i++)
            {
                var go = Instantiate(prefab) as GameObject;
                go.name = prefab.name;
                var component = go.GetComponent<LevelBackground>();
                component.EarlyAwake();
                component.selfTransform.SetParent(selfTransform);
                levelInstances[totalBackgrounds++] = component.GetInstanceID();
                go.SetActive(false);
                pool.Push(component);
            }
        }

        var spawnedNode = pool.Pop();
        spawnedNode.PrepareSpawn();
        return spawnedNode;
    }
}
