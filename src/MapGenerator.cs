/*
 * Builds a procedural route map for one tournament level in a Unity scene. A grid of candidate
 * dots is spawned inside MapLimits, and each line picks one dot per row from its own pair of
 * columns; unpicked dots are removed, and the rest are jittered, linked by curved LineRenderers
 * and diagonal connectors, and joined to a start dot below and a boss dot above. CreateMap is the
 * entry point and runs every stage in a fixed order, because each stage reads what earlier ones
 * left in the shared lists and in each MapDot's link fields. Dot types are then rolled row by row,
 * the background is sized to fit, and scenery is placed in gaps kept clear of the drawn lines. The
 * UnityEngine generator is seeded from the stored map seed before generation, so a stored seed
 * replays the same draws, and is reseeded from the clock afterwards.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TMPro;
using I2.Loc;

public class MapGenerator : MonoBehaviour
{
    /// <summary>
    /// Grid dots in row-major order (row by row, left to right within a row). After ClearUnusedDots
    /// each row keeps exactly Lines dots, so RandomizeDotLocations and
    /// EnsureMinimumDistanceForDotsFromEachOther can reach the dot above or below by adding or
    /// subtracting Lines.
    /// </summary>
    public List<MapDot> SpawnedDots = new List<MapDot>();
    /// <summary>
    /// Filled bottom row first by CreateDots; ClearUnusedDots later removes the unpicked dots,
    /// leaving the dots of each line left to right.
    /// </summary>
    public List<List<MapDot>> DotRows = new List<List<MapDot>>();     // A list containing lists. Each list entry is the row for dot spawning
    /// <summary>
    /// Built by ChooseDotsForLines: each inner list holds one dot per row, bottom to top, and
    /// DrawLines turns each list into one curve.
    /// </summary>
    public List<List<MapDot>> DotsForLines = new List<List<MapDot>>();    // Same as above. One list per line.
    /// <summary>
    /// Holds every LineRenderer made by DrawLines and CreateConnectorLine, so ClearLines can
    /// destroy them before the next map.
    /// </summary>
    public List<LineRenderer> SpawnedLines = new List<LineRenderer>();

    public GameObject DotPrefab;
    public GameObject LinePrefab;
    /// <summary>
    /// Columns, Rows and Lines are reloaded from GlobalVariables in CreateMap, where Rows is then
    /// scaled by run modifiers or the chosen game duration.
    /// </summary>
    private int Columns;
    private int Rows;
    private int Lines;

    /// <summary>
    /// Records which way the latest connector from a line index went, so CreateConnectorLines can
    /// lower the odds of repeating that side.
    /// </summary>
    private enum ConnectorDirection
    {
        None,
        Left,
        Right
    }

    /// <summary>
    /// Range of the random offset length used by RandomizeDotLocations; the two multipliers then
    /// stretch the offset separately on x and y.
    /// </summary>
    private float RandomizationMinimum;
    private float RandomizationMaximum;
    private float XRandomizationMultiplier;
    private float YRandomizationMultiplier;

    /// <summary>
    /// Its world corners bound the dot grid. CreateMap sets its x scale to 14 + Lines * 4 and
    /// multiplies its y scale by the row-count ratio.
    /// </summary>
    public RectTransform MapLimits;

    /// <summary>
    /// Replaced on every CreateDots call by fresh dots one cell below and one cell above the grid;
    /// neither is part of SpawnedDots.
    /// </summary>
    public MapDot StarterDot;
    public MapDot EndDot;

    /// <summary>
    /// Indexed by (int)MapDotType, so its order must match that enum; ShopWareTypeIcons is likewise
    /// indexed by (int)ShopWareTypes.
    /// </summary>
    public List<Sprite> MapDotSprites = new List<Sprite>();
    public List<Sprite> ShopWareTypeIcons = new List<Sprite>();

    /// <summary>
    /// Upper bound on MapDot.Connections checked before each connector is added in
    /// CreateConnectorLines.
    /// </summary>
    private int MaxConnectionsFromDot;
    /// <summary>
    /// Set in CreateDots from the smaller grid cell dimension;
    /// EnsureMinimumDistanceForDotsFromEachOther pushes apart any pair closer than this.
    /// </summary>
    private float MinimunDistanceBetweenDots;
    private float MinimumDistanceBetweenDotsMultiplier;
    /// <summary>
    /// Base chance per dot and per direction of adding a diagonal connector, before the row and
    /// column adjustments in CreateConnectorLines.
    /// </summary>
    private float DefaultChanceToCreatoConnectors;
    private MapCurvedLine Curving;

    /// <summary>
    /// The ToSpawn targets are computed once in SetDotTypes; the LeftToSpawn counters fall as
    /// GetTypeForDot rolls shops and events, which lowers the odds for later dots.
    /// </summary>
    private int ShopsToSpawn;
    private int EventsToSpawn;
    private int ShopsLeftToSpawn;
    private int EventsLeftToSpawn;

    /// <summary>
    /// Set by CreateMap from its parameter. It moves the guaranteed shop and event rows, adds the
    /// crown scenery and makes the background taller.
    /// </summary>
    public bool LastMap;
    /// <summary>
    /// Level 1 enables the forced-fight rows, the recruitment shop and the reduced early shop odds
    /// in GetTypeForDot and CreateShopType.
    /// </summary>
    private int CurrentTournamentLevel;

    public TextMeshPro LevelText;
    public SpriteRenderer BackgroundTexture;
    public SpriteRenderer BackgroundBorder;

    /// <summary>
    /// Scenery pools per size category; ChooseScenerySprite picks one list by category and draws
    /// from it at random.
    /// </summary>
    public List<SceneryDetails> ScenerySprites_Small = new List<SceneryDetails>();
    public List<SceneryDetails> ScenerySprites_Medium = new List<SceneryDetails>();
    public List<SceneryDetails> ScenerySprites_Large = new List<SceneryDetails>();
    public List<SceneryDetails> ScenerySprites_Huge = new List<SceneryDetails>();
    // 0 == s, 1 == m, 2 == l, 3 == xl
    public Vector2[] LowestSizesInSceneryCategories_Portrait;
    /// <summary>
    /// Per-category thresholds in the same units as sprite sizes (world size × 100). A spot reaches
    /// category i when its enlarged size beats both x and y of either the portrait or the landscape
    /// entry.
    /// </summary>
    public Vector2[] LowestSizesInSceneryCategories_Landscape;

    public GameObject SceneryPrefab;
    /// <summary>
    /// Placed above EndDot, without scaling, only when LastMap is set.
    /// </summary>
    public Sprite CrownScenery;
    /// <summary>
    /// Every scenery object spawned by SpawnDecorationSpritesOnMap; the method destroys and clears
    /// these before placing new ones.
    /// </summary>
    private List<GameObject> SpawnedScenery = new List<GameObject>();


    /// <summary>
    /// The randomization, spacing, connector-chance and connection-limit values are assigned only
    /// here, so CreateMap relies on Start having run first; the curve helper must sit on the same
    /// GameObject.
    /// </summary>
    void Start()
    {
        Columns = GlobalVariables.MapColumns;
        Rows = GlobalVariables.MapRows;
        Lines = GlobalVariables.MapLines;

        RandomizationMinimum = GlobalVariables.MapDotRandomizationMinimum;
        RandomizationMaximum = GlobalVariables.MapDotRandomizationMaximum;
        XRandomizationMultiplier = GlobalVariables.MapDotRandomizationXMultiplier;
        YRandomizationMultiplier = GlobalVariables.MapDotRandomizationYMultiplier;

        MinimumDistanceBetweenDotsMultiplier = GlobalVariables.MinimumDistanceBetweenMapDotsMultiplier;
        DefaultChanceToCreatoConnectors = GlobalVariables.DefaultChanceToCreateConnectors;

        MaxConnectionsFromDot = GlobalVariables.MaxConnectionsPerMapDot;

        Curving = GetComponent<MapCurvedLine>();
    }

    /// <summary>
    /// CreateMap overwrites LastMap from its own parameter, so this toggle lasts only until the
    /// next CreateMap call.
    /// </summary>
    public void debugAdjustLastMap()
    {
        LastMap = !LastMap;
    }

    /// <summary>
    /// ForceNewSeed draws a fresh seed instead of reusing ProgressManager.MapSeed. The LastMap
    /// parameter hides the field of the same name until it is copied across below.
    /// </summary>
    public void CreateMap(bool ForceNewSeed = false, bool LastMap = false, int TournamentLevel = 99)
    {
        Columns = GlobalVariables.MapColumns;
        Rows = GlobalVariables.MapRows;
        Lines = GlobalVariables.MapLines;

        // Ratio of the final row count to the configured one; it stretches MapLimits vertically so
        // rows keep their spacing.
        float dotMapHeightMultiplier = 1f;
        if (ProgressManager.instance.ActiveRunModifiers.Contains(RunModifier.ShortTournament))
        {
            // Shortening example: 12 rows with a multiplier of 0.25 lose RoundToInt(3) = 3 rows,
            // leaving 9, and the height ratio becomes 9 / 12 = 0.75.
            Rows -= Mathf.RoundToInt(Rows * GlobalVariables.TournamentLengthMultiplierValue);

            dotMapHeightMultiplier = (float)Rows / (float)GlobalVariables.MapRows;
        }
        else if (ProgressManager.instance.ActiveRunModifiers.Contains(RunModifier.LongTournament))
        {
            // Lengthening example: 12 rows with 0.25 gain 3, giving 15 rows and a height ratio of
            // 1.25.
            Rows += Mathf.RoundToInt(Rows * GlobalVariables.TournamentLengthMultiplierValue);

            dotMapHeightMultiplier = (float)Rows / (float)GlobalVariables.MapRows;
        }
        else
        {
            // Duration scaling applies only when neither length modifier is active; GameDuration
            // indexes the multiplier table.
            if (GlobalVariables.PlayerCanAdjustGameDuration)
            {
                Rows = Mathf.RoundToInt(Rows * GlobalVariables.TournamentLengthMultipliers[ProgressManager.instance.GameDuration]);

                dotMapHeightMultiplier = (float)Rows / (float)GlobalVariables.MapRows;
            }
        }

        // Width grows by 4 units per line, e.g. 3 lines give 14 + 12 = 26, which keeps the column
        // width roughly constant as lines are added.
        MapLimits.transform.localScale = new Vector3(14 + Lines * 4, MapLimits.transform.localScale.y * dotMapHeightMultiplier, MapLimits.transform.localScale.z);
        
        int ForcedSeed = -1;
        if (ForceNewSeed)
        {
            // Range's upper bound is exclusive for ints, so the forced seed is 1 to 9,999,999 and
            // always passes the > -1 test in GenerateSeedForRNG.
            ForcedSeed = UnityEngine.Random.Range(1, 10000000);
        }
        GenerateSeedForRNG(ForcedSeed);

        // Copied to the field because the parameter shares its name; SetDotTypes,
        // SetBackgroundSize and SpawnDecorationSpritesOnMap read the field.
        this.LastMap = LastMap;
        CurrentTournamentLevel = TournamentLevel;
        // The translated text carries a <NUMBER> placeholder that is replaced with the level
        // number.
        LevelText.SetText(LocalizationManager.GetTranslation("UI.MAP/CurrentLevel").Replace("<NUMBER>", TournamentLevel.ToString()));

        // Order matters: pruning needs the Connections set while lines are chosen; jitter needs
        // exactly Lines dots per row; lines are baked from final positions; types read
        // DotsLeadingToThis, which the line stages fill; scenery reads the background size and the
        // line points.
        ClearAllDots();
        ClearLines();
        CreateDots();
        ChooseDotsForLines();
        ClearUnusedDots();
        InitializeMaterialsForDots();
        RandomizeDots();
        DrawLines();
        CreateConnectorLines();
        CreateStartAndEndLines();
        SetDotTypes();
        AdjustGraphicsForAlreadyVisitedDots();
        SetBackgroundSize();
        SpawnDecorationSpritesOnMap();
        if (GlobalVariables.DemoMode)
        {
            MakeDemoAdjustments();
        }

        // StarterDot is a fresh instance each call, so this greying and hiding is applied anew
        // each time.
        StarterDot.ThisDotSprite.enabled = false;           //  HIDE THE STARTER DOT BECAUSE IT'S ONLY USE IS AS THE STARTING POINT
        StarterDot.GetComponent<SpriteRenderer>().color = new Color(0.9f, 0.9f, 0.9f);

        // Doubling is safe on each call because CreateDots instantiates a new EndDot every time.
        EndDot.transform.localScale *= 2;
        EndDot.ExpansionScript.SineFloor *= 2f;
        EndDot.DefaultScale = 2f;

        // Reseeding from the clock stops randomness after generation from following the map seed.
        RandomizeRNGSeed();
    }

    /// <summary>
    /// Shared context for one scenery pass, passed by ref: the clearance threshold, sceneries used
    /// in this and the previous row (to avoid repeats) and the divisor used for diagonal distances.
    /// </summary>
    private struct SomethingForSceneries
    {
        public float MinimumQualifier;
        public MapGenerator MapGenerator;
        public List<SceneryDetails> SceneriesInThisRow;
        public List<SceneryDetails> SceneriesInLastRow;
        public float DiagonalMultiplier;
    }

    /// <summary>
    /// Returns false when any point of the line lies closer to location than MinimumQualifier.
    /// Otherwise it lowers the running nearest distance when a point is closer, divides it by a
    /// factor that peaks at 45°, and returns true if the adjusted distance still clears the
    /// threshold, lowering the running adjusted minimum.
    /// </summary>
    private bool CheckMinimumSeparationWithLineRenderer(LineRenderer Line, Vector2 location, Vector2 DirectionForAngleComparison, ref float CurrentlyShortestYDistance, ref float CurrentlyShortestYDistance_DiagonalAdjusted, ref SomethingForSceneries Here)
    {
        // The line's baked points are read back; z is dropped when each is converted to Vector2.
        Vector3[] Dots = new Vector3[Line.positionCount];
        Line.GetPositions(Dots);
        float RealDirectionAngle = 0f;
        foreach (Vector3 Dot in Dots)
        {
            Vector2 Dot2 = Dot;
            float DistanceFromDot = Vector2.Distance(Dot2, location);

            if (DistanceFromDot < Here.MinimumQualifier)
            {
                return false;
            }
            // The angle is recorded only when this line supplies a new nearest point; if none is
            // closer than the incoming distance it stays 0, which gives no diagonal reduction.
            if (DistanceFromDot < CurrentlyShortestYDistance)       // Store the currently shortest yDistance
            {
                CurrentlyShortestYDistance = DistanceFromDot;
                RealDirectionAngle = Vector2.Angle(DirectionForAngleComparison, Dot2 - location);
            }

        }

        // Coefficient is 1 at 45°, 0 at 0° or 90°, and negative beyond 90°; Mathf.Lerp clamps t,
        // so a negative value behaves like 0.
        float Coefficient = 1f - (Mathf.Abs(45f - RealDirectionAngle) / 45f);
        // Example with DiagonalMultiplier 1.475: a nearest point 2.95 away at 45° yields 2.95 /
        // 1.475 = 2.0, while the same distance straight ahead stays 2.95.
        float ShortestYDistanceAdjustedForDiagonals = CurrentlyShortestYDistance / Mathf.Lerp(1f, Here.DiagonalMultiplier, Coefficient);

        if (ShortestYDistanceAdjustedForDiagonals < Here.MinimumQualifier)
        {
            return false;
        }


        // Kept as the smallest adjusted value over all lines checked for this spot; callers use it
        // as half the spot height.
        if (ShortestYDistanceAdjustedForDiagonals < CurrentlyShortestYDistance_DiagonalAdjusted)
        {
            CurrentlyShortestYDistance_DiagonalAdjusted = ShortestYDistanceAdjustedForDiagonals;
        }

        return true;
    }

    /// <summary>
    /// Picks a sprite that fits a box of ScenerySquareSize world units centred on location, spawns
    /// it under this transform and records it in the current row so the next picks avoid it.
    /// </summary>
    private void CreateSceneryAtSpot(Vector2 location, Vector2 ScenerySquareSize, float MaxScalingAmount, bool building, ref SomethingForSceneries Here)
    {
        // A quick adjustment to scenery size
        if (ScenerySquareSize.x * 1.5f > ScenerySquareSize.y)
        {
            // Boxes less than 1.5 times as tall as wide shrink by 15%, e.g. 2 × 2.5 becomes 1.7 ×
            // 2.125, while taller boxes keep their size.
            ScenerySquareSize *= 0.85f;
        }

        // The building flag limits which sprites may be chosen; a null result means no sprite in
        // the category fits or all were used recently, and nothing spawns.
        SceneryDetails ChosenSceneryDetails = ChooseScenerySprite(ScenerySquareSize, MaxScalingAmount, building, ref Here);
        if (ChosenSceneryDetails == null)
        {
            return;
        }

        // Sprite sizes are in hundredths of a world unit, hence the factor 100. Example: a 1.7 ×
        // 2.125 box and a 200 × 150 sprite give min(0.85, 1.42) = 0.85, inside the clamp range
        // 0.75 to 1.25 when MaxScalingAmount is 0.25.
        float DesiredScale = Mathf.Clamp(100f * Mathf.Min(ScenerySquareSize.x / ChosenSceneryDetails.size.x, ScenerySquareSize.y / ChosenSceneryDetails.size.y), 1f - MaxScalingAmount, 1f + MaxScalingAmount);

        GameObject SpawnedScenery = Instantiate(SceneryPrefab, location, Quaternion.identity, transform);
        SpawnedScenery.transform.localScale *= DesiredScale;
        Here.SceneriesInThisRow.Add(ChosenSceneryDetails);
        SpawnedScenery.GetComponent<SpriteRenderer>().sprite = ChosenSceneryDetails.sprite;
        this.SpawnedScenery.Add(SpawnedScenery);
    }

    /// <summary>
    /// Returns a random sprite from the largest size category the box reaches, skipping sprites
    /// used in this or the previous row and applying the building rules; returns null when no
    /// candidate passes.
    /// </summary>
    private SceneryDetails ChooseScenerySprite(Vector2 size, float MaxScalingAmount, bool building, ref SomethingForSceneries Here)
    {
        SceneryDetails ChosenScenery = null;

        // Converts the box from world units to the sprite size units used by SceneryDetails.size
        // and the category thresholds.
        size *= 100f;
        // Turns the allowance into a factor, so 0.25 becomes 1.25; building spots get exactly 1,
        // so buildings never exceed their box.
        MaxScalingAmount += 1f;
        if (building)
        {
            MaxScalingAmount = 1f;
        }

        int SizeCategory = 0;

        // Scans from the largest category (3) down to 1 and takes the first one reached; if none
        // is reached, category 0 (small) is kept. Example: a 2 × 3 box at factor 1.25 becomes 250
        // × 375 for the comparison.
        for (int i = 3; i > 0; i--)
        {
            if ((MaxScalingAmount * size.x > LowestSizesInSceneryCategories_Portrait[i].x && MaxScalingAmount * size.y > LowestSizesInSceneryCategories_Portrait[i].y) ||
                (MaxScalingAmount * size.x > LowestSizesInSceneryCategories_Landscape[i].x && MaxScalingAmount * size.y > LowestSizesInSceneryCategories_Landscape[i].y))
            {
                SizeCategory = i;
                break;
            }
        }

        // Shuffling index order with the seeded generator makes the pick random but reproducible
        // for a given seed.
        List<int> OptionOrder = new List<int>();
        List<SceneryDetails> SpritesToUse = null;

        if (SizeCategory == 0)
        {
            SpritesToUse = ScenerySprites_Small;
        }
        else if (SizeCategory == 1)
        {
            SpritesToUse = ScenerySprites_Medium;
        }
        else if (SizeCategory == 2)
        {
            SpritesToUse = ScenerySprites_Large;
        }
        else if (SizeCategory == 3)
        {
            SpritesToUse = ScenerySprites_Huge;
        }

        for (int i = 0; i < SpritesToUse.Count; i++)
        {
            OptionOrder.Add(i);
        }
        Shuffle(ref OptionOrder);

        foreach (int i_Scenery in OptionOrder)
        {
            ChosenScenery = SpritesToUse[i_Scenery];

            // Rejects any sprite used in the current row or the one before, which keeps
            // neighbouring rows from repeating the same decoration.
            if (!Here.SceneriesInThisRow.Contains(ChosenScenery) && !Here.SceneriesInLastRow.Contains(ChosenScenery))
            {
                // At building spots in the small or medium category only building sprites pass; in
                // the large and huge categories any sprite can pass this test.
                if (!(SizeCategory < 2 && building) || ChosenScenery.building)
                {
                    // Building sprites are allowed only at building spots.
                    if (!ChosenScenery.building || building)
                    {
                        // Both sprite dimensions must be strictly smaller than the enlarged box.
                        if (ChosenScenery.size.x < size.x * MaxScalingAmount && ChosenScenery.size.y < size.y * MaxScalingAmount)
                        {
                            return ChosenScenery;
                        }
                    }
                }
            }
        }

        // If it went through all of them and didn't return, it failed to find one
        return null;
    }

    /// <summary>
    /// Removes the previous scenery, then places decorations beside the start and end dots, in gaps
    /// between neighbouring dots of each row, and beside the outermost dots of each row, each
    /// subject to clearance from nearby lines.
    /// </summary>
    public void SpawnDecorationSpritesOnMap()
    {
        // Null-checked because Unity objects destroyed elsewhere compare equal to null.
        foreach (GameObject item in SpawnedScenery)
        {
            if (item != null)
            {
                Destroy(item);
            }
        }
        SpawnedScenery.Clear();

        // Lies half the scaled border width left of the border's position; later code uses its x
        // as the left limit and its y as the base height.
        Vector2 BorderMiddlePoint = (Vector2)BackgroundBorder.transform.position - new Vector2(BackgroundBorder.size.x * 0.5f * BackgroundBorder.transform.localScale.x, 0f);
        // Lies half the scaled width to the right of the border's position and a full scaled
        // height above it; later code uses its x as the right limit and its y as the top.
        Vector2 BorderExtremePoint = (Vector2)BackgroundBorder.transform.position + new Vector2(BackgroundBorder.size.x * 0.5f * BackgroundBorder.transform.localScale.x, BackgroundBorder.size.y * BackgroundBorder.transform.localScale.y);
        float MaxScalingAmount = 0.25f;       // How much the scenery can go beyond the square that it is generated within

        // Clearance 1.2 is both the minimum distance from any line point and the minimum half-size
        // of a gap.
        SomethingForSceneries somethingForSceneries = new SomethingForSceneries();
        somethingForSceneries.MapGenerator = this;
        somethingForSceneries.MinimumQualifier = 1.2f;
        // A nearest line point at exactly 45° counts as 1.475 times closer to the edge of the box
        // than its straight-line distance.
        somethingForSceneries.DiagonalMultiplier = 1.475f;

        // Odds
        float odds_OneSceneryPerConnection = 0.70f;
        // Per-row chance of attempting the side sceneries; the 0.70 above is the per-gap chance
        // between neighbouring dots.
        float odds_RandomlySpawnedSceneries = 0.85f;

        // Spacing variables
        float spacingX = (BorderExtremePoint - (Vector2)StarterDot.transform.position).x;           //  When size is 7, should be 2.25
        // Vertical rise from the start dot to the leftmost row-0 dot; the next value measures the
        // rise to the rightmost row-0 dot.
        float MinYDistanceFromLine = (DotRows[0][0].transform.position - StarterDot.transform.position).y;      //  When size is 4, should be 1.5
        float MinYDistanceFromEndDot = (DotRows[0][Lines - 1].transform.position - StarterDot.transform.position).y;      //  When size is 4, should be 1.5

        // Both lists start empty; the row loop later shifts this row's list into last row's so
        // repeats are checked one row back.
        somethingForSceneries.SceneriesInThisRow = new List<SceneryDetails>();
        somethingForSceneries.SceneriesInLastRow = new List<SceneryDetails>();

        // SPAWN SCENERY NEXT TO FIRST DOT / LAST DOT
        Vector2 LeftSideOfPath = (Vector2)StarterDot.transform.position + new Vector2(-spacingX * 0.63f, MinYDistanceFromLine * 0.220f);
        // Side spots beside the start dot sit 0.63 × spacingX out and 22% of the way up to the
        // outer row-0 dots; spots beside the end dot sit 0.5 × spacingX out at its height.
        Vector2 RightSideOfPath = (Vector2)StarterDot.transform.position + new Vector2(spacingX * 0.63f, MinYDistanceFromEndDot * 0.220f);
        Vector2 LeftSideOfLastPath = (Vector2)EndDot.transform.position + new Vector2(-spacingX * 0.50f, 0);
        Vector2 RightSideOfLastPath = (Vector2)EndDot.transform.position + new Vector2(spacingX * 0.50f, 0);

        // LEFT SIDE ON FIRST DOT
        float MinimumRequiredHorizontalSpacingBetweenScenery = spacingX * 0.37f;
        // The starting height limit is the vertical gap down to the border's base; a closer point
        // on the start-dot line lowers it.
        float ShortestYDistance = Mathf.Abs((BorderMiddlePoint - LeftSideOfPath).y);      // This y distance will get replaced with something shorter = the distance to nearest object
        float ShortestYDistance_DiagonalAdjusted = ShortestYDistance;
        // CreateStartAndEndLines added the start dot's links in row-0 order, so index 0 is the
        // curve to the leftmost row-0 dot and Lines - 1 the curve to the rightmost.
        if (CheckMinimumSeparationWithLineRenderer(StarterDot.ThisDotLeadsTo[0].Item2, LeftSideOfPath, new Vector2(1f, 0), ref ShortestYDistance, ref ShortestYDistance_DiagonalAdjusted, ref somethingForSceneries))
        {
            // Line doesn't intersect this spot
            Vector2 Size = new Vector2(MinimumRequiredHorizontalSpacingBetweenScenery * 2, ShortestYDistance_DiagonalAdjusted * 2f);
            CreateSceneryAtSpot(LeftSideOfPath, Size, MaxScalingAmount, false, ref somethingForSceneries);
        }


        // RIGHT SIDE OF FIRST DOT
        MinimumRequiredHorizontalSpacingBetweenScenery = spacingX * 0.37f;
        ShortestYDistance = Mathf.Abs((BorderMiddlePoint - RightSideOfPath).y);
        ShortestYDistance_DiagonalAdjusted = ShortestYDistance;
        if (CheckMinimumSeparationWithLineRenderer(StarterDot.ThisDotLeadsTo[Lines - 1].Item2, RightSideOfPath, new Vector2(-1f, 0), ref ShortestYDistance, ref ShortestYDistance_DiagonalAdjusted, ref somethingForSceneries))
        {
            // Line doesn't intersect this spot
            Vector2 Size = new Vector2(MinimumRequiredHorizontalSpacingBetweenScenery * 2, ShortestYDistance_DiagonalAdjusted * 2f);
            CreateSceneryAtSpot(RightSideOfPath, Size, MaxScalingAmount, false, ref somethingForSceneries);
        }

        // Clearing here means the two end-dot sceneries avoid only each other; they then become
        // the previous-row list for row 0.
        somethingForSceneries.SceneriesInThisRow.Clear();

        // LEFT SIDE OF LAST DOT
        MinimumRequiredHorizontalSpacingBetweenScenery = spacingX * 0.37f;
        // For the end-dot spots the height limit starts from the vertical gap up to the border's
        // top.
        ShortestYDistance = Mathf.Abs((BorderExtremePoint - LeftSideOfLastPath).y);      // This y distance will get replaced with something shorter = the distance to nearest object
        ShortestYDistance_DiagonalAdjusted = ShortestYDistance;
        // Last-row dots get no outgoing link from DrawLines or CreateConnectorLines, so their
        // first ThisDotLeadsTo entry is their link to EndDot.
        if (CheckMinimumSeparationWithLineRenderer(EndDot.DotsLeadingToThis[0].ThisDotLeadsTo[0].Item2, LeftSideOfLastPath, new Vector2(1f, 0), ref ShortestYDistance, ref ShortestYDistance_DiagonalAdjusted, ref somethingForSceneries))
        {
            // Line doesn't intersect this spot
            Vector2 Size = new Vector2(MinimumRequiredHorizontalSpacingBetweenScenery * 2, ShortestYDistance_DiagonalAdjusted * 2f);
            CreateSceneryAtSpot(LeftSideOfLastPath, Size, MaxScalingAmount, false, ref somethingForSceneries);
        }


        // RIGHT SIDE OF LAST DOT
        MinimumRequiredHorizontalSpacingBetweenScenery = spacingX * 0.37f;
        ShortestYDistance = Mathf.Abs((BorderExtremePoint - RightSideOfLastPath).y);
        ShortestYDistance_DiagonalAdjusted = ShortestYDistance;
        if (CheckMinimumSeparationWithLineRenderer(EndDot.DotsLeadingToThis[Lines - 1].ThisDotLeadsTo[0].Item2, RightSideOfLastPath, new Vector2(-1f, 0), ref ShortestYDistance, ref ShortestYDistance_DiagonalAdjusted, ref somethingForSceneries))
        {
            // Line doesn't intersect this spot
            Vector2 Size = new Vector2(MinimumRequiredHorizontalSpacingBetweenScenery * 2, ShortestYDistance_DiagonalAdjusted * 2f);
            CreateSceneryAtSpot(RightSideOfLastPath, Size, MaxScalingAmount, false, ref somethingForSceneries);
        }


        // SPAWN SCENERY NEXT TO EXISTING LINE RENDERERS
        for (int RowIndex = 0; RowIndex < DotRows.Count; RowIndex++)
        {
            // Rotates the no-repeat lists: the previous row's picks become the ones to avoid, and
            // the current row starts empty.
            somethingForSceneries.SceneriesInLastRow = somethingForSceneries.SceneriesInThisRow;
            somethingForSceneries.SceneriesInThisRow = new List<SceneryDetails>();

            // Gap candidates lie between each pair of horizontally neighbouring dots in the row.
            for (int k = 0; k < DotRows[RowIndex].Count - 1; k++)
            {
                // SPOT BETWEEN DOT K AND DOT K + 1
                float LocationMultiplier = 2f;
                // Midpoint between dot k and dot k + 1; the two direction vectors point from it
                // back toward each dot and serve as the reference for angle checks.
                Vector2 location = (DotRows[RowIndex][k].transform.position + DotRows[RowIndex][k + 1].transform.position) / LocationMultiplier;
                Vector2 directionRight = (Vector2)DotRows[RowIndex][k].transform.position - location;
                Vector2 directionLeft = (Vector2)DotRows[RowIndex][k + 1].transform.position - location;


                // Half the gap between the two dots.
                float XDistance = Vector2.Distance(location, DotRows[RowIndex][k].transform.position);
                // 99 acts as no limit, so only nearby line points set the box height for in-row
                // spots.
                ShortestYDistance = 99f;
                ShortestYDistance_DiagonalAdjusted = 99f;

                // Reserves 1.25 units for each dot's own footprint. Example: dots 6 apart give 3 -
                // 1.25 = 1.75, which clears the 1.2 threshold and yields a box 3.5 wide; any gap
                // under 4.9 is skipped.
                XDistance -= 1.25f;
                // The checks that follow run in sequence and short-circuit, so the first line that
                // comes too close cancels the spot.
                if (XDistance >= somethingForSceneries.MinimumQualifier)       // Check that there is room for a scenery spawn
                {
                    // CHECK COLLISIONS WITH LINES BETWEEN THE TWO DOTS
                    if (DotRows[RowIndex][k].LineGoingRight == null || CheckMinimumSeparationWithLineRenderer(DotRows[RowIndex][k].LineGoingRight, location, directionRight, ref ShortestYDistance, ref ShortestYDistance_DiagonalAdjusted, ref somethingForSceneries))
                    {
                        // No line going right from left dot, or there is a line, but it doesn't intersect this spot
                        if (DotRows[RowIndex][k + 1].LineGoingLeft == null || CheckMinimumSeparationWithLineRenderer(DotRows[RowIndex][k + 1].LineGoingLeft, location, directionLeft, ref ShortestYDistance, ref ShortestYDistance_DiagonalAdjusted, ref somethingForSceneries))
                        {
                            // No line going left from right dot, or there is a line, but it doesn't intersect this spot
                            LineRenderer AdjacentLineBelow = null;
                            // The diagonals that approach this pair from below: for row 0 the
                            // start dot's links to dots k and k + 1; otherwise connectors from the
                            // row below that end on dot k or k + 1.
                            LineRenderer AdjacentLineAbove = null;
                            if (RowIndex == 0) // Handle diagonal line collissions for first row
                            {
                                // Row-0 dots have only the start dot in DotsLeadingToThis, and its
                                // ThisDotLeadsTo is in row-0 order, so index k matches dot k.
                                AdjacentLineBelow = DotRows[RowIndex][k].DotsLeadingToThis[0].ThisDotLeadsTo[k].Item2;
                                AdjacentLineAbove = DotRows[RowIndex][k + 1].DotsLeadingToThis[0].ThisDotLeadsTo[k + 1].Item2;
                            }
                            else
                            {
                                // Finds a lower dot whose left connector lands on dot k; the
                                // search below finds one whose right connector lands on dot k + 1.
                                foreach (MapDot item in DotRows[RowIndex][k].DotsLeadingToThis)
                                {
                                    if (item.ConnectedDotLeft == DotRows[RowIndex][k])
                                    {
                                        AdjacentLineBelow = item.LineGoingLeft;
                                        break;
                                    }
                                }

                                foreach (MapDot item in DotRows[RowIndex][k + 1].DotsLeadingToThis)
                                {
                                    if (item.ConnectedDotRight == DotRows[RowIndex][k + 1])
                                    {
                                        AdjacentLineAbove = item.LineGoingRight;
                                        break;
                                    }
                                }
                            }

                            if (AdjacentLineBelow == null || CheckMinimumSeparationWithLineRenderer(AdjacentLineBelow, location, directionRight, ref ShortestYDistance, ref ShortestYDistance_DiagonalAdjusted, ref somethingForSceneries))
                            {
                                // No adjacent line below, or there is a line, but it doesn't intersect this spot
                                if (AdjacentLineAbove == null || CheckMinimumSeparationWithLineRenderer(AdjacentLineAbove, location, directionLeft, ref ShortestYDistance, ref ShortestYDistance_DiagonalAdjusted, ref somethingForSceneries))
                                {
                                    // No adjacent line, or there is a line, but it doesn't intersect this spot
                                    if (Random.value <= odds_OneSceneryPerConnection)
                                    {
                                        // The box is as wide as the full gap minus the reserved
                                        // footprints and twice the nearest adjusted line distance
                                        // tall; true marks it as a building spot.
                                        Vector2 Size = new Vector2(XDistance * 2, ShortestYDistance_DiagonalAdjusted * 2);
                                        CreateSceneryAtSpot(location, Size, MaxScalingAmount, true, ref somethingForSceneries);
                                    }
                                }
                            }
                        }
                    }
                }


            }

            // SPAWN SCENERY BESIDE ROW COLUMNS
            if (RowIndex < DotRows.Count - 1)
            {
                // Side spots are tried between each row and the next, so the last row gets none.
                if (Random.value < odds_RandomlySpawnedSceneries)
                {
                    // LEFT SIDE
                    Vector2 locationL = new Vector2(((DotRows[RowIndex][0].transform.position.x + DotRows[RowIndex + 1][0].transform.position.x) / 2 + BorderMiddlePoint.x) / 2, (DotRows[RowIndex][0].transform.position.y + DotRows[RowIndex + 1][0].transform.position.y) / 2);
                    // Horizontal room from the outer dot of the two rows to the spot, which lies
                    // halfway between those dots' mean x and the border. Example: dots at -4 and
                    // -3 with the left limit at -12 put the spot at -7.75, leaving 3.75 of room.
                    float XDistance = Mathf.Abs(Mathf.Min(DotRows[RowIndex][0].transform.position.x, DotRows[RowIndex + 1][0].transform.position.x) - locationL.x);
                    // Half the vertical gap between the two rows; both distances must exceed the
                    // 1.2 clearance.
                    float YDistance = Mathf.Abs(DotRows[RowIndex][0].transform.position.y - locationL.y);
                    if (XDistance > somethingForSceneries.MinimumQualifier && YDistance > somethingForSceneries.MinimumQualifier)
                    {
                        // Width trimmed by 10% so the decoration keeps off both the dots and the
                        // border.
                        Vector2 Size = new Vector2(XDistance * 2 * 0.9f, YDistance * 2);
                        CreateSceneryAtSpot(locationL, Size, MaxScalingAmount, false, ref somethingForSceneries);
                    }


                    // RIGHT SIDE
                    Vector2 locationR = new Vector2(((DotRows[RowIndex][Lines - 1].transform.position.x + DotRows[RowIndex + 1][Lines - 1].transform.position.x) / 2 + BorderExtremePoint.x) / 2, (DotRows[RowIndex][Lines - 1].transform.position.y + DotRows[RowIndex + 1][Lines - 1].transform.position.y) / 2);
                    // Mirrors the left side using the rightmost dots, Max instead of Min, and the
                    // right limit.
                    XDistance = Mathf.Abs(Mathf.Max(DotRows[RowIndex][Lines - 1].transform.position.x, DotRows[RowIndex + 1][Lines - 1].transform.position.x) - locationR.x);
                    YDistance = Mathf.Abs(DotRows[RowIndex][Lines - 1].transform.position.y - locationR.y);
                    if (XDistance > somethingForSceneries.MinimumQualifier && YDistance > somethingForSceneries.MinimumQualifier)
                    {
                        Vector2 Size = new Vector2(XDistance * 2 * 0.9f, YDistance * 2);
                        CreateSceneryAtSpot(locationR, Size, MaxScalingAmount, false, ref somethingForSceneries);
                    }
                }
            }
        }

        // SPAWN A SCENERY ON LAST DOT
        if (LastMap)
        {
            // The crown skips sprite selection, scaling and the no-repeat lists; it is tracked
            // only so the next pass removes it.
            GameObject SpawnedScenery = Instantiate(SceneryPrefab, EndDot.transform.position + new Vector3(0, 4.15f, 0), Quaternion.identity, transform);
            SpawnedScenery.GetComponent<SpriteRenderer>().sprite = CrownScenery;
            this.SpawnedScenery.Add(SpawnedScenery);
        }
    }

    /// <summary>
    /// Sizes the border and inner texture to the distance between start and end dots and to the
    /// line count, then pins the level text near the lower right corner.
    /// </summary>
    private void SetBackgroundSize()
    {
        // Start and end share the same x, so this is effectively the map's vertical span.
        float HeightOfMap = Vector2.Distance(StarterDot.transform.position, EndDot.transform.position);

        // Example: 3 lines give 92 + 36 = 128 units before the border's x scale is applied.
        float WidthOfMap = 92 + Lines * 12;

        // Height adds 6.5 units of margin to the map span and divides by the border's y scale,
        // plus 2.
        BackgroundBorder.size = new Vector2(WidthOfMap * BackgroundBorder.transform.localScale.x, 2f + (HeightOfMap + 6.5f) / BackgroundBorder.transform.localScale.y);
        // Dividing by the texture's own scale makes it cover the same area as the border despite
        // different transform scales.
        BackgroundTexture.size = new Vector2(BackgroundBorder.size.x / BackgroundTexture.transform.localScale.x, BackgroundBorder.size.y / BackgroundTexture.transform.localScale.y);
        // Raised by half the border height, so the texture's centre sits mid-border above its
        // origin.
        BackgroundTexture.transform.localPosition = new Vector2(0, BackgroundBorder.size.y / 2);

        if (LastMap)
        {
            // The final map gets 3 extra units of height for the crown; shifting the texture up by
            // half of that keeps it aligned with the border.
            BackgroundBorder.size += new Vector2(0f, 3f);
            BackgroundTexture.size += new Vector2(0f, 3f);
            BackgroundTexture.transform.localPosition += new Vector3(0f, 1.5f, 0f);
        }

        // Placed 5.6 units in from the right edge and 2.5 above the bottom of the border, relative
        // to the parent.
        LevelText.transform.localPosition = new Vector2(-5.6f + BackgroundBorder.size.x / 2, -BackgroundBorder.size.y / 2 + 2.5f);
    }

    /// <summary>
    /// Runs after ClearUnusedDots, so only surviving dots and the two end dots are initialized.
    /// </summary>
    private void InitializeMaterialsForDots()
    {
        StarterDot.InitializeMaterial();
        EndDot.InitializeMaterial();
        foreach (MapDot item in SpawnedDots)
        {
            item.InitializeMaterial();
        }
    }

    /// <summary>
    /// Assigns a type to each dot bottom row first, so GetTypeForDot can read the already-set types
    /// of the dots leading into the current one.
    /// </summary>
    private void SetDotTypes()
    {
        // Targets exclude two rows. Example: 12 rows, 3 lines and a 0.1 chance give
        // RoundToInt(3.0) = 3 shops.
        ShopsToSpawn = Mathf.RoundToInt((Rows - 2) * Lines * GlobalVariables.MapDotShopChance);
        if (GlobalVariables.AlwaysHaveShopBeforeBoss)
        {
            // Forced shops in GetTypeForDot never decrement ShopsLeftToSpawn, so the guaranteed
            // pre-boss shop and the level-1 recruitment shop are subtracted from the target here.
            ShopsToSpawn--;
        }
        if (CurrentTournamentLevel == 1 && GlobalVariables.ForceShopWithRecruitmentOnFirstMapOnRow > 0)
        {
            ShopsToSpawn--;
        }
        ShopsLeftToSpawn = ShopsToSpawn;

        // Same formula with the event chance; the guaranteed event before the final boss is
        // subtracted the same way.
        EventsToSpawn = Mathf.RoundToInt((Rows - 2) * Lines * GlobalVariables.MapDotEventChance);
        if (GlobalVariables.AlwaysHaveEventBeforeFinalBoss && LastMap)
        {
            EventsToSpawn--;
        }
        EventsLeftToSpawn = EventsToSpawn;

        // Counts dots not yet typed; GetTypeForDot divides the remaining shops and events by it,
        // so odds rise when the remaining quota is high relative to dots left.
        int DotsLeftToGet = Rows * Lines;
        for (int i = 0; i < Rows; i++)
        {
            // Indexing j < Lines relies on each row holding exactly Lines dots after pruning.
            List<MapDot> CurrentRow = DotRows[i];
            for (int j = 0; j < Lines; j++)
            {
                MapDot CurrentDot = CurrentRow[j];
                CurrentDot.DotType = GetTypeForDot(CurrentDot, DotsLeftToGet);

                if (CurrentDot.DotType == MapDotType.Shop)
                {
                    // The row index decides whether this is the level-1 recruitment shop that
                    // always sells characters.
                    CurrentDot.ShopWareTypes = CreateShopType(i);
                    CurrentDot.ShopIconsParent.gameObject.SetActive(true);
                    AdjustShopWareIcons(CurrentDot);
                }

                // EndDot is not in DotRows; its sprite is set in CreateDots.
                CurrentDot.ThisDotSprite.sprite = MapDotSprites[(int)CurrentDot.DotType];       //  Apply correct sprite based on dot type

                DotsLeftToGet--;
            }
        }
    }

    /// <summary>
    /// Called after generation so later randomness no longer depends on the map seed.
    /// </summary>
    public void RandomizeRNGSeed()
    {
        try
        {
            // Ticks is a long; the cast keeps its low 32 bits under C#'s default unchecked
            // arithmetic.
            Random.InitState((int)System.DateTime.Now.Ticks);
        }
        catch
        {
            Debug.LogWarning("Was unable to randomize RNG seed with time");
            // Fallback draws the new seed from the generator's current state.
            Random.InitState(Random.Range(1, 10000000));
        }
    }

    /// <summary>
    /// Seed precedence: a forced seed, then a stored MapSeed above 0, then a fresh draw; the result
    /// is written back so reloading the level replays the same map.
    /// </summary>
    public void GenerateSeedForRNG(int ForcedSeed = -1)
    {
        int RNGSeed;
        if (ForcedSeed > -1)
        {
            RNGSeed = ForcedSeed;
        }
        else
        {
            if (ProgressManager.instance.MapSeed > 0)
            {
                RNGSeed = ProgressManager.instance.MapSeed;
            }
            else
            {
                RNGSeed = Random.Range(1, 10000000);
            }
        }


        ProgressManager.instance.MapSeed = RNGSeed;
        Random.InitState(RNGSeed);
    }

    /// <summary>
    /// Lays out a Columns × Rows grid of dots at cell centres inside MapLimits, then adds the start
    /// dot one cell below the grid and the boss dot one cell above, both centred horizontally.
    /// </summary>
    public void CreateDots()
    {
        ClearAllDots();

        //      Gets Edges of the fitting square
        Vector3[] WorldCorners = new Vector3[4];
        // GetWorldCorners returns corners clockwise from bottom left, so index 0 is bottom left
        // and index 2 is top right.
        MapLimits.GetWorldCorners(WorldCorners);
        Vector2 BottomLeftFittingSquare = WorldCorners[0];
        Vector2 TopRightFittingSquare = WorldCorners[2];

        // Cell size. Example: a 26-wide, 30-tall area with 6 columns and 10 rows gives cells 4.33
        // wide and 3 tall, so the minimum dot distance is 3 times the multiplier.
        float xDistance = (TopRightFittingSquare.x - BottomLeftFittingSquare.x) / Columns;
        float yDistance = (TopRightFittingSquare.y - BottomLeftFittingSquare.y) / Rows;
        if (xDistance < yDistance)
        {
            MinimunDistanceBetweenDots = xDistance * MinimumDistanceBetweenDotsMultiplier;       // Distance required between dots. Small amounts of shifting left or right is allowed, as long as this required distance is observed
        }
        else
        {
            MinimunDistanceBetweenDots = yDistance * MinimumDistanceBetweenDotsMultiplier;       // Used height instead if vertical space between dots was limiting factor
        }


        // The curve helper scales its bends by the column width.
        Curving.CurvingSizeComparisonDistance = xDistance;

        // DotIDs run from 1 in row-major order; the start dot uses 0 and the end dot 1000.
        // AdjustGraphicsForAlreadyVisitedDots matches saved visits by these IDs.
        int CurrentIndex = 1;
        for (int i = 0; i < Rows; i++)        // For each row
        {
            List<MapDot> ThisRow = new List<MapDot>();
            for (int j = 0; j < Columns; j++)        // For each column
            {
                // Spawn Dot
                MapDot NewDot = Instantiate(DotPrefab, BottomLeftFittingSquare + new Vector2(xDistance / 2 + j * xDistance, yDistance / 2 + i * yDistance), Quaternion.identity, transform).GetComponent<MapDot>();
                // Grid dots keep scale 1; CreateMap sets the end dot's default scale to 2.
                NewDot.DefaultScale = 1f;

                // Set row and column indexes within the dot's script
                NewDot.ColumnIndex = j;
                // ColumnIndex here is the grid column; ChooseDotsForLines overwrites it with the
                // line index for picked dots.
                NewDot.RowIndex = i;
                NewDot.DotID = CurrentIndex;

                // Add to dot-row that is to be used later
                ThisRow.Add(NewDot);

                // Add to dots list
                SpawnedDots.Add(NewDot);
                CurrentIndex++;
            }
            // Rows are appended bottom to top, so DotRows[0] is the row nearest the start dot.
            DotRows.Add(ThisRow);
        }

        // STARTER DOT
        GameObject ExtraDot_Bottom = Instantiate(DotPrefab, new Vector2(BottomLeftFittingSquare.x + (TopRightFittingSquare.x - BottomLeftFittingSquare.x) * 0.5f, BottomLeftFittingSquare.y - yDistance), Quaternion.identity, transform);
        // Marked visited so the player's route begins from it.
        StarterDot = ExtraDot_Bottom.GetComponent<MapDot>();
        StarterDot.Visited = true;
        StarterDot.DotID = 0;

        // END DOT
        GameObject ExtraDot_Top = Instantiate(DotPrefab, new Vector2(BottomLeftFittingSquare.x + (TopRightFittingSquare.x - BottomLeftFittingSquare.x) * 0.5f, TopRightFittingSquare.y + yDistance), Quaternion.identity, transform);
        // RowIndex is set one past the final grid row.
        EndDot = ExtraDot_Top.GetComponent<MapDot>();
        EndDot.DotID = 1000;
        // One past the last grid row, which places it above every grid dot in row order.
        EndDot.RowIndex = Rows + 1;
        EndDot.DotType = MapDotType.BossFight;
        EndDot.ThisDotSprite.sprite = MapDotSprites[(int)EndDot.DotType];       //  Apply correct sprite based on dot type
    }

    /// <summary>
    /// Picks three shop ware types at random and returns them sorted by enum value, so the same
    /// kind of ware always takes the same slot.
    /// </summary>
    public List<ShopWareTypes> CreateShopType(int RowID)
    {
        List<ShopWareTypes> ChosenWareTypes;

        List<int> items = new List<int>();
        // One index per ShopWareTypes value; at least three values are needed for the picks below.
        for (int i = 0; i < System.Enum.GetValues(typeof(ShopWareTypes)).Length; i++)
        {
            items.Add(i);
        }
        Shuffle(ref items);

        // On level 1 at the recruitment row, Characters is removed from the shuffle and appended
        // afterwards, so that shop always has two random types plus Characters.
        if (CurrentTournamentLevel == 1 && RowID == GlobalVariables.ForceShopWithRecruitmentOnFirstMapOnRow)
        {
            items.Remove((int)ShopWareTypes.Characters);        // Remove the ability to create a shop with character from the list
            ChosenWareTypes = new List<ShopWareTypes>
            {
                (ShopWareTypes)items[0],
                (ShopWareTypes)items[1]
            };
            ChosenWareTypes.Add(ShopWareTypes.Characters);      // Add the character tile with a 100% chance
        }
        else
        {
            ChosenWareTypes = new List<ShopWareTypes>
            {
                (ShopWareTypes)items[0],
                (ShopWareTypes)items[1],
                (ShopWareTypes)items[2]
            };
        }

        // Order by pet, dice, what ever else => pet always in first slot
        ChosenWareTypes.Sort((ShopWareTypes a, ShopWareTypes b) => {return ((int)a).CompareTo((int)b);});      //      Orders by pet, dice, protein and orb

        // The list was sorted by enum value just above, so each kind of ware keeps a fixed slot
        // position.
        return ChosenWareTypes;
    }

    public void AdjustShopWareIcons(MapDot dot)
    {
        // Assumes the dot has at least as many icon renderers as ware types.
        for (int i = 0; i < dot.ShopWareTypes.Count; i++)
        {
            dot.ShopTypeIcons[i].sprite = GetSpriteForShopType(dot.ShopWareTypes[i]);
        }
    }

    public Sprite GetSpriteForShopType(ShopWareTypes type)
    {
        return ShopWareTypeIcons[(int)type];
    }

    /// <summary>
    /// Rules in order of precedence: row 0 and level-1 opening rows are fights; the level-1
    /// recruitment row is a shop; treasure rows; the pre-boss shop row; the pre-final-boss event
    /// row; otherwise odds-based rolls for event, shop or fight, with elites possible among fights.
    /// </summary>
    private MapDotType GetTypeForDot(MapDot dot, int RemainingDots)
    {
        // Core default type
        MapDotType ReturnType = MapDotType.Fight;

        // First dot only has fights
        if (dot.RowIndex == 0)
        {
            return ReturnType;
        }

        // The level-1 guaranteed rows are checked before the treasure rows, so they take priority
        // over them.
        if (CurrentTournamentLevel == 1 && dot.RowIndex <= GlobalVariables.ForceFightsOnFirstMapUpToRow)
        {
            //  Forced to have fights up to this row (introduces the game)
            return ReturnType;
        }

        if (CurrentTournamentLevel == 1 && dot.RowIndex == GlobalVariables.ForceShopWithRecruitmentOnFirstMapOnRow)
        {
            //  Forced to have a shop in this node (guarantee recruitments)
            return MapDotType.Shop;
        }

        // Rows / 2 is integer division, e.g. 9 rows put the treasure on row 4.
        if (GlobalVariables.AlwaysHaveTreasureInMiddleOfMap && dot.RowIndex == Rows / 2)      // Always has treasure in the middle of the map
        {
            ReturnType = MapDotType.Treasure;
        }
        else if (dot.RowIndex > 0 && dot.RowIndex % GlobalVariables.MapDotTreasureFrequency == 0)     // Treasure in every set dot rows
        {
            ReturnType = MapDotType.Treasure;
        }
        else
        {
            // Always a shop before boss
            if (GlobalVariables.AlwaysHaveShopBeforeBoss)
            {
                // The final map moves the shop one row earlier because the row just below the boss
                // is reserved for the event.
                if ((!LastMap && dot.RowIndex == Rows - 1) || (LastMap && dot.RowIndex == Rows - 2))
                {
                    ReturnType = MapDotType.Shop;
                    return ReturnType;
                }
            }

            // Always an event before final fight
            if (GlobalVariables.AlwaysHaveEventBeforeFinalBoss && LastMap && dot.RowIndex == Rows - 1)
            {
                // This row skips the random roll entirely.
                ReturnType = MapDotType.Event;
            }
            else
            {
                // Otherwise normal random odds

                // Setup odds
                float OddsMultiplier = 1.7f;
                // Odds scale the remaining quota by 1.7. Example: 2 events left over 20 remaining
                // dots gives 1.7 × 0.1 = 0.17.
                float OddsForEvent = OddsMultiplier * ((float)EventsLeftToSpawn / (float)RemainingDots);
                // The 0.66 factor is applied after event odds are computed, so in the first third
                // of level 1 it lowers only shop odds: 1.7 becomes 1.122.
                if (CurrentTournamentLevel == 1 && dot.RowIndex < Rows / 3)
                {
                    OddsMultiplier *= 0.66f;
                }
                float OddsForShop = OddsMultiplier * ((float)ShopsLeftToSpawn / (float)RemainingDots);

                // No Events or Shops next two each others
                bool DoBothContainEventType = DoDotsConnectingToThisContainDotType(MapDotType.Event);
                // Checks only dots with a link into this one; a matching type bans the same type
                // here and halves the other.
                bool DoBothContainShopType = DoDotsConnectingToThisContainDotType(MapDotType.Shop);
                if (DoBothContainEventType)
                {
                    OddsForEvent = 0f;
                    OddsForShop *= 0.5f;
                }
                if (DoBothContainShopType)
                {
                    OddsForEvent *= 0.5f;
                    OddsForShop = 0f;
                }

                // Last fights
                bool ForceFightLastRow = false;
                // Marks the row just before the guaranteed shop row so it cannot roll a shop; an
                // event can still be rolled there.
                if (GlobalVariables.AlwaysHaveShopBeforeBoss)       // Always a shop before boss
                {
                    if ((!LastMap && dot.RowIndex == Rows - 2) || (LastMap && dot.RowIndex == Rows - 3))
                    {
                        ForceFightLastRow = true;
                    }
                }


                // Make roll

                if (Random.value < OddsForEvent)        //Event
                {
                    // The event and shop tests each draw their own Random.value, so the shop roll
                    // is independent of the event roll.
                    EventsLeftToSpawn--;
                    ReturnType = MapDotType.Event;
                }
                else if (Random.value < OddsForShop && !ForceFightLastRow)      //Shop
                {
                    ShopsLeftToSpawn--;
                    ReturnType = MapDotType.Shop;
                }
                else //Fight
                {
                    // The elite gate reads the level from ProgressManager, not the
                    // CurrentTournamentLevel field used elsewhere in this method.
                    if (ProgressManager.instance.CurrentTournamentLevel > 1 || (ProgressManager.instance.CurrentTournamentLevel == 1 && dot.RowIndex >= GlobalVariables.MinimumDotRowForElites))
                    {
                        if (Random.value < GlobalVariables.MapDotEliteFightChance)
                        {
                            if (!DoDotsConnectingToThisContainDotType(MapDotType.EliteFight))       // No two elites next to each other
                            {
                                ReturnType = MapDotType.EliteFight;
                            }
                        }
                    }
                }

            }



        }

        return ReturnType;


        // Check if dots connecting have a certain type of dot connected to it
        bool DoDotsConnectingToThisContainDotType(MapDotType type)
        {
            // Captures dot from the enclosing method; its links come from line order and
            // connectors, both from rows below.
            foreach (MapDot item in dot.DotsLeadingToThis)
            {
                if (item.DotType == type)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// For each line, picks one dot in every row, records the line's dots bottom to top, links each
    /// dot to the next one up, and counts its links so unpicked dots can be removed.
    /// </summary>
    public void ChooseDotsForLines()
    {
        for (int i = 0; i < Lines; i++)     // For each line
        {
            List<MapDot> ThisLine = new List<MapDot>();
            for (int j = 0; j < Rows; j++)       // For each row
            {
                // Line i draws from columns 2i and 2i + 1, so lines use disjoint column pairs and
                // never share a dot; Range with ints returns 0 or 1.
                int ColumnForDot = (i * 2) + Random.Range(0, 2);
                // The first and last rows of the outermost lines use fixed columns so the links to
                // the start and end dots are predictable.
                if (j == 0 && i == 0)           // Adjust going to starter dot
                {
                    ColumnForDot = 1;
                }
                else if (j == 0 && i == Lines - 1)
                {
                    ColumnForDot = Columns - 2;
                }
                else if (j == Rows - 1 && i == 0)        // Adjust going to end dot
                {
                    ColumnForDot = 1;
                }
                else if (j == Rows - 1 && i == Lines - 1)
                {
                    ColumnForDot = Columns - 2;
                }

                ThisLine.Add(DotRows[j][ColumnForDot]);     // Chose the dot and added to this line's list

                // Adjust connections -values
                DotRows[j][ColumnForDot].Connections++;
                // Inner rows count two links (down and up); the first and last rows count one,
                // since their start- and end-dot links are counted later in CreateConnectorLine.
                if (j > 0 && j < Rows - 1)
                {
                    DotRows[j][ColumnForDot].Connections++;
                }

                // Reused as the line index; RandomizeDotLocations compares it with Lines - 1 to
                // find the rightmost line.
                DotRows[j][ColumnForDot].ColumnIndex = i;
            }

            // Adjust connected dots
            for (int j = 0; j < ThisLine.Count - 1; j++)     // Done with each of the dots
            {
                // The DotsLeadingToThis entries written here are what GetTypeForDot checks for
                // neighbouring types.
                ThisLine[j].ConnectedDotUp = ThisLine[j + 1];
                ThisLine[j + 1].DotsLeadingToThis.Add(ThisLine[j]);

            }

            // DrawLines later builds one curve per entry here.
            DotsForLines.Add(ThisLine);
        }
    }

    /// <summary>
    /// Turns each line's dot list into one curved LineRenderer and records, for every dot but the
    /// last, the next dot paired with that whole curve.
    /// </summary>
    public void DrawLines()
    {
        foreach (List<MapDot> CurrentLine in DotsForLines)
        {
            // One renderer spans the whole line, so every dot on it shares the same LineGoingUp
            // and ThisDotLeadsTo entries that refer to one curve.
            LineRenderer NewLine = Instantiate(LinePrefab, Vector2.zero, Quaternion.identity, transform).GetComponent<LineRenderer>();   // Create a line

            int index = 0;
            int max = CurrentLine.Count;
            foreach (MapDot dot in CurrentLine)
            {
                dot.LineGoingUp = NewLine;
                if (index < max - 1)
                {
                    dot.ThisDotLeadsTo.Add((CurrentLine[index + 1], NewLine));
                }
                index++;
            }

            bool ConnectorLine = false;
            // The points come from the dots' current positions, so this must run after
            // RandomizeDots; later moves would not update the curve.
            List<Vector2> CurvedDots = Curving.ReturnDotsOfCurvedLine(CurrentLine, 20, false, ConnectorLine);

            // positionCount is set before SetPosition so every index is valid.
            NewLine.positionCount = CurvedDots.Count;
            for (int i = 0; i < CurvedDots.Count; i++)
            {
                NewLine.SetPosition(i, CurvedDots[i]);
            }

            SpawnedLines.Add(NewLine);
        }
    }

    /// <summary>
    /// Walks rows bottom to top, excluding the last, and adds diagonal connectors to the
    /// neighbouring line's dot in the next row, with odds tuned to spread connectors across rows
    /// and lines and to avoid crossings.
    /// </summary>
    public void CreateConnectorLines()
    {
        // LastIndex and LineCurrentIndex are the leftmost and rightmost line indices; DotRowIndex
        // follows the foreach position so the next row can be indexed.
        int LastIndex = 0;
        int LineCurrentIndex = Lines - 1;
        int LengthCurrentIndex = DotRows.Count - 1;
        int DotRowIndex = 0;
        int ConnectorCount = 0;
        int CurrentlyModifiedColumn = -1;
        List<ConnectorDirection> DirectionsPerColumn = new List<ConnectorDirection>();

        List<int> ConnectorsPerColumn = new List<int>();
        for (int i = 0; i < Lines; i++)
        {
            ConnectorsPerColumn.Add(0);
            DirectionsPerColumn.Add(ConnectorDirection.None);
        }

        foreach (List<MapDot> Row in DotRows)
        {
            // The last row is skipped because there is no row above it to connect to.
            if (DotRows.IndexOf(Row) == LengthCurrentIndex)     // Last row, no connections upwards
            {
                DotRowIndex++;      // Just adjust stats here to get the correct column of choices
            }
            else                // Not last row, so create connections
            {
                // Per-row state: whether a connector already exists on this row, and the line
                // indices that received one.
                bool connectorCreatedThisRow = false;
                List<int> PotentialNeighbouringLines = new List<int>();

                List<int> OrderOfDotCheck = new List<int>();
                for (int i = 0; i < Lines; i++)
                {
                    OrderOfDotCheck.Add(i);
                }
                // Dots are visited in random order so no line is always first to claim a
                // connector.
                Shuffle(ref OrderOfDotCheck);

                foreach (int DotIndex in OrderOfDotCheck)                       // Go through potential dots
                {
                    MapDot TargetDot = Row[DotIndex];
                    bool CloseBuddyOnLeft = false;
                    bool CloseBuddyOnRight = false;

                    foreach (int Index in PotentialNeighbouringLines)            // Go through used dot indexes
                    {
                        // Adjust the variables looking for close buddies
                        if (DotIndex - 1 == Index)
                        {
                            // A right connector from the left neighbour and a left connector from
                            // this dot would cross between the rows, so the left side is blocked;
                            // the next check mirrors this on the right.
                            if (Row[DotIndex - 1].ConnectedDotRight != null)
                            {
                                CloseBuddyOnLeft = true;
                            }
                        }
                        else if (DotIndex + 1 == Index)
                        {
                            if (Row[DotIndex + 1].ConnectedDotLeft != null)
                            {
                                CloseBuddyOnRight = true;
                            }
                        }
                    }

                    // Example with a base of 0.3: a second connector on the row halves it to 0.15,
                    // and a below-average column doubles that back to 0.3.
                    float TotalPercentageChanceToCreateConnectorLines = DefaultChanceToCreatoConnectors;
                    if (connectorCreatedThisRow)
                    {
                        TotalPercentageChanceToCreateConnectorLines *= 0.5f;        // Not as great chance to get second connector on row
                    }
                    // CurrentlyModifiedColumn carries over between rows, so the line that took the
                    // latest connector gets a tenth of the chance on its next try.
                    if (DotIndex == CurrentlyModifiedColumn)
                    {
                        TotalPercentageChanceToCreateConnectorLines *= 0.1f;            // Avoid two lines next to each other
                    }
                    // Compares this line's connector count with the mean over all lines so far.
                    if (ConnectorsPerColumn[DotIndex] < (float)ConnectorCount / (float)Lines)
                    {
                        TotalPercentageChanceToCreateConnectorLines *= 2f;      // Fewer connectors in this column than on average
                    }

                    float DirectionMultiplierLeft = 1;
                    float DirectionMultiplierRight = 1;
                    // Repeating the last direction is halved; the rightmost line can only go left,
                    // so it keeps 0.75 instead. Right connectors mirror this with the leftmost
                    // line.
                    if (DirectionsPerColumn[DotIndex] == ConnectorDirection.Left)
                    {
                        DirectionMultiplierLeft = 0.5f;
                        if (DotIndex == LineCurrentIndex)
                        {
                            DirectionMultiplierLeft = 0.75f;
                        }
                    }
                    if (DirectionsPerColumn[DotIndex] == ConnectorDirection.Right)
                    {
                        DirectionMultiplierRight = 0.5f;
                        if (DotIndex == LastIndex)
                        {
                            DirectionMultiplierRight = 0.75f;
                        }
                    }

                    // CreateConnectorLine increments Connections, so a left connector made here is
                    // counted before the right one is tried.
                    if (!CloseBuddyOnLeft && TargetDot.Connections < MaxConnectionsFromDot)     // Left
                    {
                        if (DotIndex > LastIndex)
                        {
                            if (Random.value < TotalPercentageChanceToCreateConnectorLines * DirectionMultiplierLeft)
                            {
                                // Direction code 1 is left in CreateConnectorLine; the target is
                                // the neighbouring line's dot in the next row.
                                CreateConnectorLine(TargetDot, DotRows[DotRowIndex + 1][DotIndex - 1], 1);
                                connectorCreatedThisRow = true;
                                CurrentlyModifiedColumn = DotIndex;
                                PotentialNeighbouringLines.Add(DotIndex);
                                ConnectorsPerColumn[DotIndex]++;
                                ConnectorCount++;
                                DirectionsPerColumn[DotIndex] = ConnectorDirection.Left;
                            }
                        }
                    }
                    if (!CloseBuddyOnRight && TargetDot.Connections < MaxConnectionsFromDot)    // Right
                    {
                        if (DotIndex < LineCurrentIndex)
                        {
                            if (Random.value < TotalPercentageChanceToCreateConnectorLines * DirectionMultiplierRight)
                            {
                                // Direction code 3 is right.
                                CreateConnectorLine(TargetDot, DotRows[DotRowIndex + 1][DotIndex + 1], 3);
                                connectorCreatedThisRow = true;
                                CurrentlyModifiedColumn = DotIndex;
                                PotentialNeighbouringLines.Add(DotIndex);
                                ConnectorsPerColumn[DotIndex]++;
                                ConnectorCount++;
                                DirectionsPerColumn[DotIndex] = ConnectorDirection.Right;
                            }
                        }
                    }

                }

                DotRowIndex++;
            }
        }
    }

    /// <summary>
    /// Adds one curved link between two dots: counts it on both, sets the direction fields for
    /// codes 1 (left), 2 (up) and 3 (right), any other code sets none, and always records the link
    /// in ThisDotLeadsTo and DotsLeadingToThis.
    /// </summary>
    private void CreateConnectorLine(MapDot Start, MapDot End, int LineDirection)
    {
        LineRenderer NewLine = Instantiate(LinePrefab, Vector2.zero, Quaternion.identity, transform).GetComponent<LineRenderer>();
        Start.Connections++;
        End.Connections++;
        if (LineDirection == 1)
        {
            Start.LineGoingLeft = NewLine;
            Start.ConnectedDotLeft = End;
        }
        else if (LineDirection == 2)
        {
            Start.LineGoingUp = NewLine;
            Start.ConnectedDotUp = End;
        }
        else if (LineDirection == 3)
        {
            Start.LineGoingRight = NewLine;
            Start.ConnectedDotRight = End;
        }

        Start.ThisDotLeadsTo.Add((End, NewLine));
        End.DotsLeadingToThis.Add(Start);

        List<MapDot> ListForCurvingMethod = new List<MapDot>
        {
            Start,
            End
        };
        bool ConnectorLine = false;
        // The call differs from DrawLines only in its third argument, which is true here.
        List<Vector2> CurvedDots = Curving.ReturnDotsOfCurvedLine(ListForCurvingMethod, 20, true, ConnectorLine);

        NewLine.positionCount = CurvedDots.Count;
        for (int i = 0; i < CurvedDots.Count; i++)
        {
            NewLine.SetPosition(i, CurvedDots[i]);
        }

        // Recorded so ClearLines can remove it with the lines.
        SpawnedLines.Add(NewLine);
    }

    /// <summary>
    /// After pruning, SpawnedDots starts with row 0 left to right and ends with the last row, so
    /// the start dot links to row 0 and every dot of the last row links to the end dot.
    /// </summary>
    private void CreateStartAndEndLines()
    {
        for (int i = 0; i < Lines; i++)
        {
            // The start dot's direction code is i + 1, so with three lines its links are stored as
            // left, up and right, and ThisDotLeadsTo ends up in row-0 order.
            CreateConnectorLine(StarterDot, SpawnedDots[i], i + 1);
            // Walks the last row from its rightmost dot leftward; with three lines the code is 2,
            // which sets each last-row dot's up fields to the end-dot link.
            CreateConnectorLine(SpawnedDots[SpawnedDots.Count - i - 1], EndDot, Lines - 1);
        }
    }

    public void Shuffle(ref List<int> list)
    {
        // Fisher–Yates shuffle driven by the seeded UnityEngine generator, so a given seed always
        // gives the same order.
        int n = list.Count;
        while (n > 1)
        {
            n--;
            // The int overload of Range excludes its maximum, so k runs from 0 to n inclusive.
            int k = Random.Range(0, n + 1);
            int value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    public void ClearUnusedDots()
    {
        // Collects first and removes afterwards, because removing from SpawnedDots while iterating
        // it would throw.
        List<MapDot> NotConnectedDots = new List<MapDot>();
        foreach (MapDot item in SpawnedDots)
        {
            if (item.Connections == 0)
            {
                NotConnectedDots.Add(item);
            }
        }

        foreach (MapDot item in NotConnectedDots)
        {
            // RowIndex was fixed at creation, so it finds the dot's row even after ColumnIndex was
            // reused.
            DotRows[item.RowIndex].Remove(item);
            SpawnedDots.Remove(item);
            Destroy(item.gameObject);
        }
    }

    public void PrintDotRows()
    {
        // Logs the position of any destroyed or missing entry, since destroyed Unity objects
        // compare equal to null.
        foreach (List<MapDot> Row in DotRows)
        {
            Debug.Log("NewRow");
            int ix = 0;
            foreach (MapDot dot in Row)
            {
                if (dot == null)
                {
                    Debug.Log("HEY! " + ix);
                }
                ix++;
            }
        }
    }

    public void ClearAllDots()
    {
        // Destroy is deferred to the end of the frame; clearing the lists right away keeps later
        // stages from seeing the old dots.
        foreach (MapDot item in SpawnedDots)
        {
            Destroy(item.gameObject);
        }
        SpawnedDots.Clear();
        DotsForLines.Clear();
        DotRows.Clear();
    }

    public void ClearLines()
    {
        foreach (LineRenderer item in SpawnedLines)
        {
            Destroy(item.gameObject);
        }
        SpawnedLines.Clear();
    }

    public void RandomizeDots()
    {
        RandomizeDotLocations();

        // Jitters once, then repeats the spacing pass until no pair is too close or the 11th pass
        // is reached.
        int index = 0;
        while (true)
        {
            // A true result means at least one dot moved, and moving one dot can bring it close to
            // another, so the pass runs again.
            bool Throwback = EnsureMinimumDistanceForDotsFromEachOther();
            index += 1;
            if (Throwback)
            {
                if (index > 10)
                {
                    Debug.LogWarning("RANDOMIZE DOTS WENT OVER 10 ITERATIONS");
                    break;
                }
                else
                {
                    continue;
                }
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// Moves each dot by a random offset, retrying while the offset would cross its left or right
    /// neighbour on the same row or, for inner rows, the dot on the same line above or below.
    /// </summary>
    public void RandomizeDotLocations()
    {
        int ix = 0;
        foreach (MapDot dot in SpawnedDots)
        {
            // After ten rejected draws the dot keeps its position.
            int Safety = 0;
            Vector2 DirVector = Vector2.zero;
            while (true)
            {
                Safety += 1;
                if (Safety > 10)
                {
                    Debug.LogWarning("Dot randomization going over 10");
                    DirVector = Vector2.zero;
                    break;
                }
                // The length factor falls between the configured minimum and maximum, and the
                // direction comes from a point inside the unit circle.
                DirVector = Random.Range(RandomizationMinimum, RandomizationMaximum) * Random.insideUnitCircle;
                DirVector = new Vector2(DirVector.x * XRandomizationMultiplier, DirVector.y * YRandomizationMultiplier);

                // In the row-major list, ix - 1 is the left neighbour, already moved, and ix + 1
                // is the right neighbour, not yet moved.
                if (dot.ColumnIndex > 0)       // previous
                {
                    if (dot.transform.position.x + DirVector.x < SpawnedDots[ix - 1].transform.position.x)
                    {
                        continue;
                    }
                }
                if (dot.ColumnIndex < Lines - 1)        // Next
                {
                    if (dot.transform.position.x + DirVector.x > SpawnedDots[ix + 1].transform.position.x)
                    {
                        continue;
                    }
                }

                // Inner rows only: ix ± Lines is the dot on the same line one row down or up,
                // which relies on each row holding exactly Lines dots.
                if (dot.RowIndex > 0 && dot.RowIndex < Rows - 1)
                {
                    if (dot.transform.position.y + DirVector.y < SpawnedDots[ix - Lines].transform.position.y)
                    {
                        continue;
                    }
                }
                if (dot.RowIndex > 0 && dot.RowIndex < Rows - 1)
                {
                    if (dot.transform.position.y + DirVector.y > SpawnedDots[ix + Lines].transform.position.y)
                    {
                        continue;
                    }
                }

                break;
            }

            // Offsets are applied one dot at a time, so later dots check against already-moved
            // neighbours.
            dot.transform.position += (Vector3)DirVector;
            ix++;
        }
    }

    public bool EnsureMinimumDistanceForDotsFromEachOther()     // => true = RandomizeDots() method will run again
    {
        // Returns true when any dot was moved, so RandomizeDots runs another pass.
        bool DestroyedDots = false;

        int ix_OuterLoop = 0;
        int IndexLimit = SpawnedDots.Count - 1;

        foreach (MapDot item_OuterLoop in SpawnedDots)
        {
            for (int j = 0; j < Lines * 3; j++)       // Checks the three dots before and after, as well as ones directly on top and below of itself
            {
                // Scans a window of 3 × Lines list positions starting Lines before the dot, e.g.
                // with 3 lines dot 7 is compared with dots 4 to 12 except itself.
                int ix_InnerLoop = j + ix_OuterLoop - Lines;

                if (ix_InnerLoop != ix_OuterLoop)
                {
                    if (ix_InnerLoop >= 0)
                    {
                        if (ix_InnerLoop < IndexLimit)
                        {
                            float Distance = Vector2.Distance(item_OuterLoop.transform.position, SpawnedDots[ix_InnerLoop].transform.position);
                            if (Distance < MinimunDistanceBetweenDots)
                            {
                                DestroyedDots = true;
                                // A negative maxDistance moves away from the other dot. Example:
                                // dots 1.0 apart move to about 2.3 apart, plus up to 0.3 of random
                                // jitter; only the outer dot moves.
                                Vector2 NewLocation = Vector2.MoveTowards(item_OuterLoop.transform.position, SpawnedDots[ix_InnerLoop].transform.position, -Distance * 1.3f) + 0.3f * Random.insideUnitCircle;
                                item_OuterLoop.transform.position = NewLocation;
                                // One correction per dot per pass; any other close neighbour is
                                // handled on the next pass.
                                break;      // Move to next potential dot
                            }
                        }

                    }
                }

            }



            ix_OuterLoop++;
        }

        return DestroyedDots;
    }

    public void AdjustGraphicsForAlreadyVisitedDots()
    {
        foreach (MapDot item in SpawnedDots)
        {
            // Saved visits are matched by DotID, which comes from the grid position and so stays
            // the same for an identical grid layout.
            if (ProgressManager.instance.VisitedMapDots.Contains(item.DotID))
            {
                item.Visited = true;
            }

            if (item.Visited)
            {
                item.PerformInitialVisitedStatusActions();
            }
        }
        // The start dot is not in SpawnedDots and is always treated as visited.
        StarterDot.PerformInitialVisitedStatusActions();
    }

    private void MakeDemoAdjustments()
    {
        foreach (MapDot item in SpawnedDots)
        {
            // Tints every dot on the demo's final row in the base renderer and in the type sprite.
            if (item.RowIndex == GlobalVariables.DemoEndsAtRow)
            {
                item.GetComponent<SpriteRenderer>().color = new Color(1f, 0.5f, 0.5f);
                item.ThisDotSprite.color = new Color(1f, 0.5f, 0.5f);
            }
        }
    }

    public void DebugDistance(Transform A, Transform B)
    {
        // Logs the planar distance between two transforms, ignoring z.
        Debug.Log(Vector2.Distance(A.transform.position, B.transform.position));
    }


}
