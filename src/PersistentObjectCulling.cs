/*
 * On load, destroys the listed objects when a ProgressManager already exists and is active; if
 * reading it throws, for example with no instance, nothing is destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

public class PersistentObjectCulling : MonoBehaviour
{
    public List<GameObject> SingletonParents = new List<GameObject>();

    void Awake()
    {
        try
        {
            if (ProgressManager.instance.gameObject.activeSelf)
            {
                foreach (GameObject go in SingletonParents)
                {
                    Destroy(go);
                }
            }
        }
        catch { }
    }
}
