/*
 * Loads random name pools from tab-separated text assets and hands out names by numeric race code.
 * Start fills the team-name, character-name and boss-name tables once for the current I2
 * Localization language code, picking per-language files or per-language columns. Each public
 * loader clears its tables first, so calling it again replaces the data instead of appending.
 * GetName routes a race number to a random pick from a regular-race list, a neutral-unit list or
 * the boss dictionary, and GetTeamName joins two random halves. Any lookup made before Start has
 * run finds empty tables.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

public class GlobalNameDatabase : MonoBehaviour
{
    /// <summary>
    /// Singleton reference set by the first Awake; a later copy destroys its own GameObject.
    /// </summary>
    public static GlobalNameDatabase instance;

    /// <summary>
    /// One file for all languages, with each language's two team-name halves held in a pair of
    /// columns; see LoadTeamNamesForCurrentLanguage.
    /// </summary>
    [SerializeField] private TextAsset teamnamedata;

    /// <summary>
    /// Each character-name file is read as columns 0 to 18, one per regular race, and each
    /// misc-name file as columns 0 to 10, one per neutral unit type. Every language has its own
    /// file. Boss names share a single file with one column per language.
    /// </summary>
    [SerializeField] private TextAsset characternames;
    [SerializeField] private TextAsset characternames_CN;
    [SerializeField] private TextAsset characternames_JP;
    [SerializeField] private TextAsset characternames_KO;

    [SerializeField] private TextAsset miscnames;
    [SerializeField] private TextAsset miscnames_CN;
    [SerializeField] private TextAsset miscnames_JP;
    [SerializeField] private TextAsset miscnames_KO;
    [SerializeField] private TextAsset bossnames;

    public List<string> MinotaurNames = new List<string>();
    public List<string> WerewolfNames = new List<string>();
    public List<string> ElfNames = new List<string>();
    public List<string> DryadNames = new List<string>();
    public List<string> VampireNames = new List<string>();
    public List<string> DemonNames = new List<string>();
    public List<string> WizardNames = new List<string>();
    public List<string> WhispererNames = new List<string>();
    public List<string> GnomeNames = new List<string>();
    public List<string> TrollNames = new List<string>();
    public List<string> UndineNames = new List<string>();
    public List<string> LizardNames = new List<string>();
    public List<string> DwarfNames = new List<string>();
    public List<string> SlithererNames = new List<string>();
    public List<string> ProwlerNames = new List<string>();
    public List<string> UmibozuNames = new List<string>();
    public List<string> AngelNames = new List<string>();
    public List<string> KitsuneNames = new List<string>();
    public List<string> ChainedNames = new List<string>();
    public List<string> SnakeNames = new List<string>();
    public List<string> FlyNames = new List<string>();
    public List<string> GremlinNames = new List<string>();
    public List<string> GoblinNames = new List<string>();
    public List<string> CultistNames = new List<string>();
    public List<string> GargoyleNames = new List<string>();
    public List<string> GhoulNames = new List<string>();
    public List<string> ShroomerNames = new List<string>();
    public List<string> OrcNames = new List<string>();
    public List<string> SkeletonNames = new List<string>();
    public List<string> BloodElementalNames = new List<string>();

    public List<string> TeamNames_Part1 = new List<string>();
    public List<string> TeamNames_Part2 = new List<string>();

    /// <summary>
    /// Keyed by the boss race number parsed from the first column of the boss file.
    /// </summary>
    Dictionary<int, string> BossNames = new Dictionary<int, string>();

    void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
        }
    }

    /// <summary>
    /// The three loaders fill separate tables, so their order here does not change the result.
    /// </summary>
    void Start()
    {
        LoadTeamNamesForCurrentLanguage();
        LoadCharacterNamesForCurrentLanguage();
        LoadBossNamesForCurrentLanguage();
    }

    public void LoadBossNamesForCurrentLanguage()
    {
        // Cleared first because Dictionary.Add throws on a key already present, which a second
        // load would otherwise hit.
        BossNames.Clear();

        TextAsset data1 = bossnames;

        string[] lines = data1.text.Split('\n');

        // Starts at 1 to skip the header row. It stops before the last element, which is the empty
        // piece left after a trailing newline, so a file without a final newline loses its last
        // row.
        for (int i = 1; i < lines.Length - 1; i++)
        {
            string[] fields = lines[i].Split('\t');

            if (fields[0] != "")
            {
                // The dictionary key is the number read from column 0.
                int index = i;
                int.TryParse(fields[0], out index);

                // Column 1 holds the default name, and columns 2, 3 and 4 hold the zh-CN, ja and
                // ko names. Every other language code reads column 1.
                int lineToGrab = 1;
                if (LocalizationManager.CurrentLanguageCode == "zh-CN")
                {
                    lineToGrab = 2;
                }
                else if (LocalizationManager.CurrentLanguageCode == "ja")
                {
                    lineToGrab = 3;
                }
                else if (LocalizationManager.CurrentLanguageCode == "ko")
                {
                    lineToGrab = 4;
                }

                // An empty localized cell falls back to column 1, so a boss with only a default
                // name still gets one entry. A repeated id in column 0 makes Add throw.
                if (fields[lineToGrab] != "")
                {
                    BossNames.Add(index, fields[lineToGrab]);
                }
                else
                {
                    BossNames.Add(index, fields[1]);
                }
            }
        }
    }

    public void LoadCharacterNamesForCurrentLanguage()
    {
        MinotaurNames.Clear();
        WerewolfNames.Clear();
        ElfNames.Clear();
        DryadNames.Clear();
        VampireNames.Clear();
        DemonNames.Clear();
        WizardNames.Clear();
        WhispererNames.Clear();
        GnomeNames.Clear();
        TrollNames.Clear();
        UndineNames.Clear();
        LizardNames.Clear();
        DwarfNames.Clear();
        SlithererNames.Clear();
        ProwlerNames.Clear();
        UmibozuNames.Clear();
        AngelNames.Clear();
        KitsuneNames.Clear();
        ChainedNames.Clear();
        SnakeNames.Clear();
        GremlinNames.Clear();
        FlyNames.Clear();
        GoblinNames.Clear();
        CultistNames.Clear();
        GargoyleNames.Clear();
        GhoulNames.Clear();
        ShroomerNames.Clear();
        OrcNames.Clear();
        SkeletonNames.Clear();
        BloodElementalNames.Clear();

        // Character and neutral-unit files are chosen as a pair per language. Any code other than
        // zh-CN, ja or ko gets the default pair.
        TextAsset data1 = null;
        TextAsset data2 = null;

        if (LocalizationManager.CurrentLanguageCode == "zh-CN")
        {
            data1 = characternames_CN;
            data2 = miscnames_CN;
        }
        else if (LocalizationManager.CurrentLanguageCode == "ja")
        {
            data1 = characternames_JP;
            data2 = miscnames_JP;
        }
        else if (LocalizationManager.CurrentLanguageCode == "ko")
        {
            data1 = characternames_KO;
            data2 = miscnames_KO;
        }
        else
        {
            data1 = characternames;
            data2 = miscnames;
        }

        string[] lines = data1.text.Split('\n');

        // Each row adds at most one name per race and skips empty cells, so columns may have
        // different lengths. Every row needs at least 19 tab-separated cells, or the indexing
        // below throws IndexOutOfRangeException.
        for (int i = 1; i < lines.Length - 1; i++)
        {
            string[] fields = lines[i].Split('\t');

            if (fields[0] != "")
            {
                MinotaurNames.Add(fields[0]);
            }

            if (fields[1] != "")
            {
                WerewolfNames.Add(fields[1]);
            }

            if (fields[2] != "")
            {
                ElfNames.Add(fields[2]);
            }

            if (fields[3] != "")
            {
                DryadNames.Add(fields[3]);
            }

            if (fields[4] != "")
            {
                VampireNames.Add(fields[4]);
            }

            if (fields[5] != "")
            {
                DemonNames.Add(fields[5]);
            }

            if (fields[6] != "")
            {
                WizardNames.Add(fields[6]);
            }

            if (fields[7] != "")
            {
                WhispererNames.Add(fields[7]);
            }

            if (fields[8] != "")
            {
                GnomeNames.Add(fields[8]);
            }

            if (fields[9] != "")
            {
                TrollNames.Add(fields[9]);
            }

            if (fields[10] != "")
            {
                UndineNames.Add(fields[10]);
            }

            if (fields[11] != "")
            {
                LizardNames.Add(fields[11]);
            }

            // Column order is not the race-number order used in GetName. Column 12 fills
            // AngelNames (race 17), 13 fills ProwlerNames (race 15), 14 fills DwarfNames (race 13)
            // and 15 fills SlithererNames (race 14).
            if (fields[12] != "")
            {
                AngelNames.Add(fields[12]);
            }

            if (fields[13] != "")
            {
                ProwlerNames.Add(fields[13]);
            }

            if (fields[14] != "")
            {
                DwarfNames.Add(fields[14]);
            }

            if (fields[15] != "")
            {
                SlithererNames.Add(fields[15]);
            }

            if (fields[16] != "")
            {
                UmibozuNames.Add(fields[16]);
            }

            if (fields[17] != "")
            {
                KitsuneNames.Add(fields[17]);
            }

            if (fields[18] != "")
            {
                ChainedNames.Add(fields[18]);
            }
        }

        string[] lines2 = data2.text.Split('\n');

        // Uses the same skip rules as the character file, and each row of the misc file needs at
        // least 11 cells. Here column 1 feeds GremlinNames and column 2 feeds FlyNames.
        for (int i = 1; i < lines2.Length - 1; i++)
        {
            string[] fields = lines2[i].Split('\t');

            if (fields[0] != "")
            {
                SnakeNames.Add(fields[0]);
            }

            if (fields[1] != "")
            {
                GremlinNames.Add(fields[1]);
            }

            if (fields[2] != "")
            {
                FlyNames.Add(fields[2]);
            }

            if (fields[3] != "")
            {
                GoblinNames.Add(fields[3]);
            }

            if (fields[4] != "")
            {
                CultistNames.Add(fields[4]);
            }

            if (fields[5] != "")
            {
                GargoyleNames.Add(fields[5]);
            }

            if (fields[6] != "")
            {
                GhoulNames.Add(fields[6]);
            }

            if (fields[7] != "")
            {
                ShroomerNames.Add(fields[7]);
            }

            if (fields[8] != "")
            {
                OrcNames.Add(fields[8]);
            }

            if (fields[9] != "")
            {
                SkeletonNames.Add(fields[9]);
            }

            if (fields[10] != "")
            {
                BloodElementalNames.Add(fields[10]);
            }
        }
    }

    public void LoadTeamNamesForCurrentLanguage()
    {
        TeamNames_Part1.Clear();
        TeamNames_Part2.Clear();

        // Team names always come from the same asset; only the pair of columns that is read
        // changes with the language.
        TextAsset data = teamnamedata;

        string[] lines = data.text.Split('\n');

        // Columns 0 and 1 are the default. Each listed code moves to a later pair; for example, ru
        // reads columns 6 and 7 and tr reads 24 and 25, so under tr every row needs at least 26
        // cells.
        int lineToPull = 0;
        int lineToPull2 = 1;

        if (LocalizationManager.CurrentLanguageCode == "fi")
        {
            lineToPull = 2;
            lineToPull2 = 3;
        }
        else if (LocalizationManager.CurrentLanguageCode == "zh-CN")
        {
            lineToPull = 4;
            lineToPull2 = 5;
        }
        else if (LocalizationManager.CurrentLanguageCode == "ru")
        {
            lineToPull = 6;
            lineToPull2 = 7;
        }
        else if (LocalizationManager.CurrentLanguageCode == "ja")
        {
            lineToPull = 8;
            lineToPull2 = 9;
        }
        else if (LocalizationManager.CurrentLanguageCode == "fr")
        {
            lineToPull = 10;
            lineToPull2 = 11;
        }
        else if (LocalizationManager.CurrentLanguageCode == "de")
        {
            lineToPull = 12;
            lineToPull2 = 13;
        }
        else if (LocalizationManager.CurrentLanguageCode == "ko")
        {
            lineToPull = 14;
            lineToPull2 = 15;
        }
        else if (LocalizationManager.CurrentLanguageCode == "es-ES")
        {
            lineToPull = 16;
            lineToPull2 = 17;
        }
        else if (LocalizationManager.CurrentLanguageCode == "it")
        {
            lineToPull = 18;
            lineToPull2 = 19;
        }
        else if (LocalizationManager.CurrentLanguageCode == "pt-BR")
        {
            lineToPull = 20;
            lineToPull2 = 21;
        }
        else if (LocalizationManager.CurrentLanguageCode == "pl")
        {
            lineToPull = 22;
            lineToPull2 = 23;
        }
        else if (LocalizationManager.CurrentLanguageCode == "tr")
        {
            lineToPull = 24;
            lineToPull2 = 25;
        }

        for (int i = 1; i < lines.Length - 1; i++)
        {
            string[] fields = lines[i].Split('\t');

            // The two halves are gathered independently, so a row may supply only a first half or
            // only a second half.
            if (fields[lineToPull] != "")
            {
                TeamNames_Part1.Add(fields[lineToPull]);
            }

            if (fields[lineToPull2] != "")
            {
                TeamNames_Part2.Add(fields[lineToPull2]);
            }
        }
    }

    #region Get Name
    /// <summary>
    /// Race codes are split by range: above 1000 are neutral units, 100 to 1000 are bosses, and
    /// anything lower is a regular race 1 to 19. So 1000 counts as a boss code, while 0, negatives
    /// and 20 to 99 fall to the default and get a Minotaur name.
    /// </summary>
    public string GetName(int Race)
    {
        if (Race > 1000)
        {
            //Neutral unit
            return GetNeutralUnitName(Race);
        }
        else if (Race > 99)
        {
            //Boss
            return GetBossName(Race);
        }
        else
        {
            switch (Race)
            {
                case 1:
                    // Random.Range with int bounds excludes the maximum, so the index runs from 0
                    // to Count - 1. On an empty list it returns 0, and the indexing throws.
                    return MinotaurNames[Random.Range(0, MinotaurNames.Count)];
                case 2:
                    return WerewolfNames[Random.Range(0, WerewolfNames.Count)];
                case 3:
                    return ElfNames[Random.Range(0, ElfNames.Count)];
                case 4:
                    return DryadNames[Random.Range(0, DryadNames.Count)];
                case 5:
                    return VampireNames[Random.Range(0, VampireNames.Count)];
                case 6:
                    return DemonNames[Random.Range(0, DemonNames.Count)];
                case 7:
                    return WizardNames[Random.Range(0, WizardNames.Count)];
                case 8:
                    return WhispererNames[Random.Range(0, WhispererNames.Count)];
                case 9:
                    return GnomeNames[Random.Range(0, GnomeNames.Count)];
                case 10:
                    return TrollNames[Random.Range(0, TrollNames.Count)];
                case 11:
                    return UndineNames[Random.Range(0, UndineNames.Count)];
                case 12:
                    return LizardNames[Random.Range(0, LizardNames.Count)];
                case 13:
                    return DwarfNames[Random.Range(0, DwarfNames.Count)];
                case 14:
                    return SlithererNames[Random.Range(0, SlithererNames.Count)];
                case 15:
                    return ProwlerNames[Random.Range(0, ProwlerNames.Count)];
                case 16:
                    return UmibozuNames[Random.Range(0, UmibozuNames.Count)];
                case 17:
                    return AngelNames[Random.Range(0, AngelNames.Count)];
                case 18:
                    return KitsuneNames[Random.Range(0, KitsuneNames.Count)];
                case 19:
                    return ChainedNames[Random.Range(0, ChainedNames.Count)];
                default:
                    return MinotaurNames[Random.Range(0, MinotaurNames.Count)];
            }
        }
    }

    /// <summary>
    /// Race 113 skips the table and takes its name from a localization key. Other codes are looked
    /// up in BossNames, and "?" is returned if the code is absent.
    /// </summary>
    public string GetBossName(int Race)
    {
        if (Race == 113)
        {
            return I2.Loc.LocalizationManager.GetTranslation("CHARACTER/RACE_113_name");
        }

        foreach(KeyValuePair<int, string> kp in BossNames)
        {
            if (kp.Key == Race)
            {
                return kp.Value;
            }
        }

        return "?";
    }

    /// <summary>
    /// The checks run in order, so exact codes win before the range tests. 1101, 1102 and 1103 give
    /// snake, gremlin and fly names, and any other code below 1300 (including 1001 to 1100) gives a
    /// goblin name. 1300 to 1399 is cultist, and 1401 to 1403 is gargoyle, ghoul or shroomer.
    /// Everything else below 1600 (1400 and 1404 onward) is orc, 1600 to 2099 skeleton, 2100 to
    /// 2199 blood elemental, and 2200 to 2299 a demon from the character file. 2300 and above give
    /// "?".
    /// </summary>
    public string GetNeutralUnitName(int Race)
    {
        if (Race == 1101)
        {
            return SnakeNames[Random.Range(0, SnakeNames.Count)];
        }
        else if (Race == 1102)
        {
            return GremlinNames[Random.Range(0, GremlinNames.Count)];
        }
        else if (Race == 1103)
        {
            return FlyNames[Random.Range(0, FlyNames.Count)];
        }
        else if (Race < 1300)
        {
            return GoblinNames[Random.Range(0, GoblinNames.Count)];
        }
        else if (Race < 1400)
        {
            return CultistNames[Random.Range(0, CultistNames.Count)];
        }
        else if (Race == 1401)
        {
            return GargoyleNames[Random.Range(0, GargoyleNames.Count)];
        }
        else if (Race == 1402)
        {
            return GhoulNames[Random.Range(0, GhoulNames.Count)];
        }
        else if (Race == 1403)
        {
            return ShroomerNames[Random.Range(0, ShroomerNames.Count)];
        }
        else if (Race < 1600)
        {
            return OrcNames[Random.Range(0, OrcNames.Count)];
        }
        else if (Race < 2100)
        {
            return SkeletonNames[Random.Range(0, SkeletonNames.Count)];
        }
        else if (Race < 2200)
        {
            return BloodElementalNames[Random.Range(0, BloodElementalNames.Count)];
        }
        else if (Race < 2300)
        {
            return DemonNames[Random.Range(0, DemonNames.Count)];
        }

        return "?";
    }
    #endregion

    public string GetTeamName()
    {
        // Joins a random first half and a random second half with nothing between them; both lists
        // must be non-empty or the indexing throws.
        return TeamNames_Part1[Random.Range(0, TeamNames_Part1.Count)] + TeamNames_Part2[Random.Range(0, TeamNames_Part2.Count)];
    }

    /// <summary>
    /// Does not use the team-name tables; the name comes from a localization key.
    /// </summary>
    public string GetEmperorTeamName()
    {
        return I2.Loc.LocalizationManager.GetTranslation("SPECIAL/EmperorTeamName");
    }
}
