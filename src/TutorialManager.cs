/*
 * Singleton that shows one-time tutorial tips taken from localized terms and keeps an archive of
 * all of them. It creates eight TutorialBox objects up front and hands requests to them in
 * rotation. While any box is active, new requests wait in TutorialQueue, and each box calls
 * ThisTutorialBoxWasClosed after its close animation so the next unseen request can show. Loading
 * a scene drops the queue and parks all boxes at once. The archive is built on the first toggle by
 * scanning localization terms per category, and it can be rebuilt in place.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using I2.Loc;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class TutorialManager : MonoBehaviour
{
    public static TutorialManager instance;
    
    [SerializeField] private GameObject TutorialBoxPrefab;
    [SerializeField] private Transform TutorialParent;
    
    /// <summary>
    /// Fixed pool filled in Start, which CurrentBoxIndex walks round-robin.
    /// </summary>
    private List<TutorialBox> TutorialBoxQueue = new List<TutorialBox>();
    
    Vector2 RestingLocation;
    /// <summary>
    /// Encoded IDs of tips already shown; for example, category value 2 with id 5 gives 2005.
    /// </summary>
    public List<int> SeenTutorials = new List<int>();
    /// <summary>
    /// Requests that arrived while a box was on screen; ThisTutorialBoxWasClosed drains it.
    /// </summary>
    public Queue<(Vector2 Position, TutorialCategory category, int id)> TutorialQueue = new Queue<(Vector2 Position, TutorialCategory category, int id)>();
    int CurrentBoxIndex;

    
    /// <summary>
    /// Image entry for one tip, matched by Category and ID. The per-language sprites are only
    /// considered when Localized is set.
    /// </summary>
    [Serializable]
    public class TutorialImage
    {
        public int ID;
        public TutorialCategory Category;
        public Sprite sprite;
        
        public bool Localized;
        public Sprite sprite_FI;
        public Sprite sprite_CN;
        public Sprite sprite_JP;
        public Sprite sprite_KO;
        public Sprite sprite_FR;
        public Sprite sprite_DE;
        public Sprite sprite_TU;
        public Sprite sprite_PT;
    }
    public List<TutorialImage> TutorialImages = new List<TutorialImage>();

    /// <summary>
    /// Number of tutorial terms found by CountAllTutorials, read by
    /// DidPlayerSeeAtleastAlmostAllTutorials.
    /// </summary>
    int TotalTutorials;

    [SerializeField] GameObject Archive_TutorialBoxPrefab, Archive_CategoryTitlePrefab;
    
    public GameObject ArchiveMainObject;
    /// <summary>
    /// Indexed by columns 0 to 2 in PopulateTutorialHistory, so at least three parents are needed.
    /// </summary>
    public List<Transform> ArchiveParents;
    
    bool ArchiveInitialized;

    void Awake()
    {
        // A second manager destroys itself, and the first instance stays.
        if(instance != null)
        {
            Destroy(gameObject);
            return;
        }
        
        instance = this;
    }

    void Start()
    {
        // Subscribed once here; OnSceneLoaded then resets the tutorial state on every scene load.
        SceneManager.sceneLoaded += OnSceneLoaded;
        RestingLocation = new Vector2(-1999f, -1999f);
        // Every pooled box starts parked at the same off-screen spot that closed boxes return to.
        for(int i = 0; i < 8; i++)
        {
            GameObject tutorial = Instantiate(TutorialBoxPrefab, TutorialParent);
            tutorial.transform.position = RestingLocation;
            TutorialBox box = tutorial.GetComponent<TutorialBox>();
            box.RestingLocation = RestingLocation;
            TutorialBoxQueue.Add(box);
        }
        
        CountAllTutorials();
    }
    
    /// <summary>
    /// Checks term indices 0 to 30 for each of the four categories and sums the hits, so a category
    /// with terms _0 to _11 adds 12.
    /// </summary>
    void CountAllTutorials()
    {
        int CountTipsForCategory(TutorialCategory category)
        {
            int count = 0;
            
            for(int i = 0; i <= 30; i++)
            {
                if(LocalizationManager.GetTermData($"TUTORIAL/{category.ToString()}_{i}") != null)
                {
                    count++;
                }
            }

            return count;
        }
        
        TotalTutorials = 0;
        
        TotalTutorials += CountTipsForCategory(TutorialCategory.Battle);
        TotalTutorials += CountTipsForCategory(TutorialCategory.General);
        TotalTutorials += CountTipsForCategory(TutorialCategory.Map);
        TotalTutorials += CountTipsForCategory(TutorialCategory.Characters);
    }
    
    public bool DidPlayerSeeAtleastAlmostAllTutorials()
    {
        // Up to seven tips may be missing: with 60 counted tips, 53 seen returns true and 52
        // returns false.
        if(SeenTutorials.Count >= TotalTutorials - 7) return true;
        
        return false;
    }
    public void ResetSeenTutorials()
    {
        SeenTutorials.Clear();
    }
    
    public void ShowTutorialTip_IfViable(Vector2 Position, TutorialCategory category, int id, float delay = 0f)
    {
        // Checked before the scene and queue tests, so a request that was already seen, or that
        // arrives while tutorials are disabled, is never queued.
        if(!ShouldThisTutorialBeShown(Position, category, id)) return;

        if(SceneManager.GetActiveScene().name == "MainMenu") return;
        
        // Only one tip is shown at a time; later requests wait and are retried when a box closes.
        if(IsThereAnActiveTutorialOnScreen())
        {
            TutorialQueue.Enqueue((Position, category, id));
            return;
        }

        // Marked as seen as soon as it is shown, so a queued duplicate of the same tip is skipped
        // later.
        int ID = (int)category*1000 + id;
        SeenTutorials.Add(ID);
        
        string textDescription = LocalizationManager.GetTranslation($"TUTORIAL/{category.ToString()}_{id.ToString()}");
        FillTutorialTags(ref textDescription);
        
        // After the index wraps around the pool, the box about to be reused may still be active.
        // It is closed at once, without the closing callback.
        if(TutorialBoxQueue[CurrentBoxIndex].BoxIsActive)
        {
            TutorialBoxQueue[CurrentBoxIndex].InstantlyCloseThisBox();
        }

        // Position is read as a viewport point and converted to screen coordinates, so (0.5, 0.5)
        // centres the box.
        TutorialBoxQueue[CurrentBoxIndex].ShowTutorial(Camera.main.ViewportToScreenPoint(Position), textDescription, GetSpriteForTutorialTip(id, category), delay);

        IncreaseBoxIndex();
    }
    
    
    bool ShouldThisTutorialBeShown(Vector2 Position, TutorialCategory category, int ID)
    {
        if(!PlayerPreferences.instance.LatestTutorialEnabled) return false;
        
        int FullID = (int)category*1000 + ID;
        if(SeenTutorials.Contains(FullID)) return false;

        return true;
    }

    /// <summary>
    /// Dequeues until it finds a request that still passes ShouldThisTutorialBeShown, and shows
    /// only that one. Entries for tips seen in the meantime, or any entries while tutorials are
    /// disabled, are dropped. The rest of the queue waits for the next close.
    /// </summary>
    public void ThisTutorialBoxWasClosed(TutorialBox box)
    {
        
        while(TutorialQueue.Count > 0)
        {
            (Vector2 Position, TutorialCategory category, int id) tutorial = TutorialQueue.Dequeue();
            if(ShouldThisTutorialBeShown(tutorial.Position, tutorial.category, tutorial.id))
            {
                ShowTutorialTip_IfViable(tutorial.Position, tutorial.category, tutorial.id);
                return;
            }
        }
    }
    
    /// <summary>
    /// The order matters: the STAT tags expand into COLOR tags, which the later lines then turn
    /// into TextMeshPro color tags. For example, &lt;STAT:STR&gt; becomes &lt;COLOR:RED&gt;, the
    /// translated stat name and &lt;/COLOR&gt;. It ends up as a &lt;color=...&gt; tag around the
    /// name, closed by &lt;/color&gt;.
    /// </summary>
    void FillTutorialTags(ref string textDescription)
    {
        if(textDescription.Contains("<STAT:STR>")) textDescription = textDescription.Replace("<STAT:STR>", "<COLOR:RED>"+LocalizationManager.GetTranslation("STAT/STR")+"</COLOR>");
        if(textDescription.Contains("<STAT:AGI>")) textDescription = textDescription.Replace("<STAT:AGI>", "<COLOR:YELLOW>"+LocalizationManager.GetTranslation("STAT/AGI")+"</COLOR>");
        if(textDescription.Contains("<STAT:WIS>")) textDescription = textDescription.Replace("<STAT:WIS>", "<COLOR:BLUE>"+LocalizationManager.GetTranslation("STAT/WIS")+"</COLOR>");
        if(textDescription.Contains("<STAT:VIT>")) textDescription = textDescription.Replace("<STAT:VIT>", "<COLOR:GREEN>"+LocalizationManager.GetTranslation("STAT/VIT")+"</COLOR>");
        if(textDescription.Contains("<STAT:AP_FULL>")) textDescription = textDescription.Replace("<STAT:AP_FULL>", "<COLOR:YELLOW>"+LocalizationManager.GetTranslation("STAT/AP_full")+"</COLOR>");
        if(textDescription.Contains("<STAT:AP>")) textDescription = textDescription.Replace("<STAT:AP>", "<COLOR:YELLOW>"+LocalizationManager.GetTranslation("STAT/AP")+"</COLOR>");
        if(textDescription.Contains("<STAT:PDMG>")) textDescription = textDescription.Replace("<STAT:PDMG>", "<COLOR:RED>"+LocalizationManager.GetTranslation("STAT/PhysicalDamage")+"</COLOR>");
        if(textDescription.Contains("<STAT:KBCHANCE>")) textDescription = textDescription.Replace("<STAT:KBCHANCE>", "<COLOR:RED>"+LocalizationManager.GetTranslation("STAT/KnockbackChance")+"</COLOR>");
        if(textDescription.Contains("<COLOR:RED>")) textDescription = textDescription.Replace("<COLOR:RED>", "<color=#FAA2A4>");
        if(textDescription.Contains("<COLOR:YELLOW>")) textDescription = textDescription.Replace("<COLOR:YELLOW>", "<color=#FFF990>");
        if(textDescription.Contains("<COLOR:BLUE>")) textDescription = textDescription.Replace("<COLOR:BLUE>", "<color=#A2F1FA>");
        if(textDescription.Contains("<COLOR:GREEN>")) textDescription = textDescription.Replace("<COLOR:GREEN>", "<color=#ABFAA2>");
        if(textDescription.Contains("<COLOR:ORANGE>")) textDescription = textDescription.Replace("<COLOR:ORANGE>", "<color=#FFAB6C>");
        if(textDescription.Contains("<COLOR:CYAN>")) textDescription = textDescription.Replace("<COLOR:CYAN>", "<color=#77FFDC>");
        if(textDescription.Contains("</COLOR>")) textDescription = textDescription.Replace("</COLOR>", "</color>");
    }
    
    public bool IsThereAnActiveTutorialOnScreen()
    {
        foreach(TutorialBox box in TutorialBoxQueue)
        {
            if(box.BoxIsActive) return true;
        }
        
        return false;
    }
    
    /// <summary>
    /// Wraps to zero, so with eight boxes index 7 is followed by 0.
    /// </summary>
    void IncreaseBoxIndex()
    {
        CurrentBoxIndex++;
        if(CurrentBoxIndex >= TutorialBoxQueue.Count) CurrentBoxIndex = 0;
    }

    void InstantlyClearTutorialBoxes()
    {
        foreach(TutorialBox box in TutorialBoxQueue)
        {
            if(box.BoxIsActive) box.InstantlyCloseThisBox();
        }
    }
    
    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // The queue is cleared before the boxes close, and the instant close does not call back,
        // so no queued tip from the old scene appears in the new one.
        TutorialQueue.Clear();
        InstantlyClearTutorialBoxes();
    }
    
    public void ToggleTutorialArchive()
    {
        // Built lazily on the first toggle, whether that toggle opens or closes the archive.
        if(!ArchiveInitialized) PopulateTutorialHistory();
        
        ArchiveMainObject.SetActive(!ArchiveMainObject.activeSelf);
        if(ArchiveMainObject.activeSelf) AudioManager.instance.PlayEffect("UI_Click");
        else AudioManager.instance.PlayEffect("UI_Back");
    }
    
    /// <summary>
    /// Does nothing until the archive has been built once. After that it destroys every entry under
    /// each column parent and builds the archive again.
    /// </summary>
    public void RecreateTutorialArchive()
    {
        if(!ArchiveInitialized) return;
        
        foreach(Transform parent in ArchiveParents)
        {
            for(int i = parent.childCount-1; i >= 0; i--)
            {
                Destroy(parent.GetChild(i).gameObject);
            }
        }
        
        PopulateTutorialHistory();
    }
    
    public void PopulateTutorialHistory()
    {
        // Adds a localized title, then one archive box per tip, under the given column.
        void CreateTipsForCategory(TutorialCategory category, int column)
        {
            GameObject categoryTitle = Instantiate(Archive_CategoryTitlePrefab, ArchiveParents[column]);
            TextMeshProUGUI title = categoryTitle.GetComponent<TextMeshProUGUI>();
            title.SetText(LocalizationManager.GetTranslation("TUTORIAL/Category_"+category.ToString()));
    
            List<(int, string)> tips = GetAllTipsForCategory(category);
            foreach((int id, string tipReference) in tips)
            {
                GameObject boxObj = Instantiate(Archive_TutorialBoxPrefab, ArchiveParents[column]);
                TutorialSimpleBox tutorialBox = boxObj.GetComponent<TutorialSimpleBox>();
                tutorialBox.text.SetText(tipReference);
                
                Sprite sprite = GetSpriteForTutorialTip(id, category);
                // The image is only switched on when a sprite exists; otherwise it keeps the
                // prefab's state.
                if(sprite)
                {
                    tutorialBox.image.sprite = sprite;
                    tutorialBox.image.gameObject.SetActive(true);
                }
            }
        }
        
        List<(int id, string tipReference)> GetAllTipsForCategory(TutorialCategory category)
        {
            List<(int, string)> tips = new List<(int, string)>();
            
            // Scans indices 0 to 40 and skips gaps, so terms _0, _1 and _4 give three tips.
            for(int i = 0; i <= 40; i++)
            {
                string key = $"TUTORIAL/{category.ToString()}_{i}";
                if(LocalizationManager.GetTermData(key) != null)
                {
                    string tutorialText = LocalizationManager.GetTranslation(key);
                    FillTutorialTags(ref tutorialText);
                    tips.Add((i, tutorialText));
                }
            }
            return tips;
        }

        // Set before building, so a later RecreateTutorialArchive call knows there are entries to
        // destroy.
        ArchiveInitialized = true;
        // General and Characters share column 0, while Battle and Map get columns 1 and 2.
        CreateTipsForCategory(TutorialCategory.General, 0);
        CreateTipsForCategory(TutorialCategory.Characters, 0);
        CreateTipsForCategory(TutorialCategory.Battle, 1);
        CreateTipsForCategory(TutorialCategory.Map, 2);
    }
    
    /// <summary>
    /// Uses the first entry that matches both category and id, and returns null if none matches.
    /// </summary>
    public Sprite GetSpriteForTutorialTip(int id, TutorialCategory category)
    {
        foreach(TutorialManager.TutorialImage img in TutorialImages)
        {
            if(img.Category == category && img.ID == id)
            {
                // A localized sprite is used only for its own language code and only when it is
                // assigned. "en", any other code, or an unassigned sprite all fall back to the
                // default sprite, so "fr" with sprite_FR empty returns sprite.
                if(img.Localized)
                {
                    string currentLanguage = LocalizationManager.CurrentLanguageCode;
                    if (currentLanguage == "en")
                    {
                        return img.sprite;
                    }
                    else if (currentLanguage == "fi" && img.sprite_FI != null)
                    {
                        return img.sprite_FI;
                    }
                    else if (currentLanguage == "zh-CN" && img.sprite_CN != null)
                    {
                        return img.sprite_CN;
                    }
                    else if (currentLanguage == "ja" && img.sprite_JP != null)
                    {
                        return img.sprite_JP;
                    }
                    else if (currentLanguage == "ko" && img.sprite_KO != null)
                    {
                        return img.sprite_KO;
                    }
                    else if (currentLanguage == "fr" && img.sprite_FR != null)
                    {
                        return img.sprite_FR;
                    }
                    else if (currentLanguage == "de" && img.sprite_DE != null)
                    {
                        return img.sprite_DE;
                    }
                    else if (currentLanguage == "tr" && img.sprite_TU != null)
                    {
                        return img.sprite_TU;
                    }
                    else if (currentLanguage == "pt-BR" && img.sprite_PT != null)
                    {
                        return img.sprite_PT;
                    }
                }
                
                return img.sprite;
            }
        }
        
        return null;
    }
    
    
    #region Debug
    public void DebugPrintActiveLocations()
    {
        foreach(TutorialBox box in TutorialBoxQueue)
        {
            if(box.BoxIsActive)
            {
                // Logs each active box's position converted to viewport coordinates twice, once
                // read as a screen point and once as a world point.
                Debug.Log(Camera.main.ScreenToViewportPoint(box.transform.position) + " / " + Camera.main.WorldToViewportPoint(box.transform.position));
            }
        }
    }
    #endregion
    
    public void ClearTutorialTexts()
    {
        // Empties the text of every pooled box, whether active or not.
        foreach(TutorialBox box in TutorialBoxQueue)
        {
            box.ClearText();
        }
    }
}
