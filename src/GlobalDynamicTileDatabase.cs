/*
 * Keeps the dynamic tile templates in one scene-wide object reached through instance, which Awake
 * sets for the first copy while later copies destroy themselves. Lookups by type search the
 * regular list first and then the special list, and random picks draw from the regular list only.
 */
using System.Collections.Generic;
using UnityEngine;

public class GlobalDynamicTileDatabase : MonoBehaviour
{
    public static GlobalDynamicTileDatabase instance;

    public List<DynamicTileDetails> DynamicTileTemplates = new List<DynamicTileDetails>();

    [Space(20)]

    public List<DynamicTileDetails> DynamicTileTemplates_Special = new List<DynamicTileDetails>();

    void Awake()
    {
        if(instance != null)
        {
            Destroy(this.gameObject);
            return;
        }
        else
            instance = this;
    }

    /// <summary>
    /// A match in the regular list wins over the special list; an unknown type logs a warning and
    /// returns null.
    /// </summary>
    public DynamicTileDetails GetDetailsForDynamicTileType(DynamicTileType type)
    {
        foreach(DynamicTileDetails details in DynamicTileTemplates)
        {
            if (details.type == type)
                return details;
        }

        foreach(DynamicTileDetails details in DynamicTileTemplates_Special)
        {
            if (details.type == type)
                return details;
        }

        Debug.LogWarning("!!! Unable to find details for dynamic tile type: " + type.ToString());
        return null;
    }

    /// <summary>
    /// Never returns a special template, and an empty regular list throws.
    /// </summary>
    public DynamicTileDetails GetRandomDynamicTileTemplate()
    {
        return DynamicTileTemplates[Random.Range(0, DynamicTileTemplates.Count)];
    }
}
