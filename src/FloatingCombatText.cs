/*
 * Pops up floating combat numbers and labels from a pool of prefab entries created in Start.
 * NewFloatingText is a coroutine that staggers texts shown for the same object and styles each
 * text by its category string. It then places the text above the given position and starts the
 * entry's own ShowText animation, which puts the entry back in textPool when it ends.
 * ObjectsWithActiveTexts holds one record for each pending or recently shown text, naming the
 * object it belongs to.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using I2.Loc;

public class FloatingCombatText : MonoBehaviour
{

    public static FloatingCombatText instance;

    public GameObject TextPrefab;

    public int poolSize = 100;

    public Dictionary<GameObject, FloatingTextEntry> DictionaryOfTextEntries;
    public List<GameObject> ObjectsWithActiveTexts;

    public Queue<FloatingTextEntry> textPool;

    private void Awake()
    {
        if (instance != null)
        {
            Destroy(this.gameObject);
            return;
        }
        instance = this;
    }
    public void Start()
    {
        textPool = new Queue<FloatingTextEntry>();
        ObjectsWithActiveTexts = new List<GameObject>();

        for (int i = 0; i < poolSize; i++)
        {
            GameObject entry = Instantiate(TextPrefab, this.transform, true);

            // Spare entries are parked at (-99, -99) until they are used.
            entry.transform.position = new Vector2(-99, -99);


            textPool.Enqueue(entry.GetComponent<FloatingTextEntry>());
        }

    }



    public IEnumerator NewFloatingText(string text, string category, Vector3 position, GameObject ObjectRelatedToText)
    {

        // With an empty pool the text is skipped rather than waiting for an entry to come back.
        if(textPool.Count == 0) 
        {   Debug.LogWarning("FLOATING TEXT POOL EMPTY!");
            yield break;
        }

        float NewDelayTimer = 0;

        // Each text still listed for the same object adds one DelayBetweenSameObjectCombatTexts,
        // so two earlier texts mean waiting twice that delay. A user_error for an object that
        // already has a text is dropped.
        foreach (GameObject obj in ObjectsWithActiveTexts)
        {
            if (obj == ObjectRelatedToText)
            {
                if(category == "user_error") { yield break; }

                NewDelayTimer += GlobalVariables.DelayBetweenSameObjectCombatTexts;                
            }
        }

        // Added before waiting, so texts started while this one waits count it too.
        ObjectsWithActiveTexts.Add(ObjectRelatedToText);

        if (NewDelayTimer > 0)
        {
            while (NewDelayTimer > 0)
            {
                NewDelayTimer -= Time.deltaTime;
                yield return null;
            }

        }

        FloatingTextEntry Entry = textPool.Dequeue();


        string ColorToUse;
        int size = 20;
        // Defaults kept by damage, heal, mana and unknown categories: size 20, placed 1.2 units
        // above, growing and rising.
        Vector3 RiseAmount = Vector3.up * 1.2f;
        float speed = 0.5f;

        bool increaseSize = true;
        bool RiseUp = true;

        if (category == "damage") { ColorToUse = "#FF2420"; }
        else if (category == "buff") { ColorToUse = "#FFCB37"; size = 16; }
        else if (category == "lighterror" || category == "user_error")
        {
            ColorToUse = "#C1C1C1";
            size = 10;
            // Error texts sit 1.0 unit above the position instead of 1.2 and stay in place.
            RiseAmount -= Vector3.up * 0.2f;
            RiseUp = false;
        }
        else if (category == "skill")
        {
            ColorToUse = "#77FFDC"; size = 12;
            increaseSize = false;
            RiseUp = false;
            RiseAmount -= Vector3.up * 0.15f;
            speed = 0.65f;
        }
        else if (category == "buffActivation")
        {
            ColorToUse = "#FFCB37"; size = 12;
            increaseSize = false;
            RiseAmount -= Vector3.up * 0.2f;
            speed = 0.75f;
        }
        else if (category == "notification")
        {
            ColorToUse = "#FFCB37";
            increaseSize = false;
            RiseUp = false;
            size = 65;
            speed = 0.5f;

            

        }
        else if (category == "heal") {ColorToUse = "#77FF69";   }
        else if (category == "mana") {  ColorToUse = "#6CD7FF"; }
        else {  ColorToUse = "#FFFFFF"; }

        Entry.SetText(text, ColorToUse, size);

        Entry.transform.position = position + RiseAmount;

        StartCoroutine(Entry.ShowText(speed,   increaseSize, RiseUp));

        // The object counts as having an active text for 0.5 seconds after display starts, which
        // is what staggers the next text; Remove drops only one matching record.
        yield return new WaitForSeconds(0.5f);

        ObjectsWithActiveTexts.Remove(ObjectRelatedToText);
    }

    /// <summary>
    /// Logs the object's position under several camera conversions, for checking where texts
    /// appear.
    /// </summary>
    public void DebuggingLocations(Transform obj)
    {
        Debug.Log(obj.position);
        Debug.Log(RectTransformUtility.WorldToScreenPoint(Camera.main, obj.position));
        Debug.Log(RectTransformUtility.WorldToScreenPoint(Camera.main, Camera.main.WorldToScreenPoint(obj.position)));
        Debug.Log(RectTransformUtility.WorldToScreenPoint(Camera.main, Camera.main.ScreenToWorldPoint(obj.position)));

        Debug.Log(Camera.main.WorldToScreenPoint(obj.position));
        Debug.Log(Camera.main.ScreenToWorldPoint(obj.position));

    }



}
