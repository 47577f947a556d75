/*
 * Holds inspector-assigned lists of battle map assets, split into normal maps without and with
 * royalty, special maps and specified maps, behind a static instance where the first copy to wake
 * wins.
 */
using System.Collections.Generic;
using UnityEngine;

public class GlobalMapDatabase : MonoBehaviour
{
    public static GlobalMapDatabase instance;

    public List<BattleMapDataSO> NormalMaps_NoRoyalty = new List<BattleMapDataSO>();
    public List<BattleMapDataSO> NormalMaps_Royalty = new List<BattleMapDataSO>();

    public List<BattleMapDataSO> SpecialMaps = new List<BattleMapDataSO>();

    public List<BattleMapDataSO> SpecifiedMaps = new List<BattleMapDataSO>();

    void Awake()
    {
        if (instance != null)
        {
            Destroy(this.gameObject);
            return;
        }
        instance = this;
    }


}
