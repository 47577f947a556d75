/// <summary>
/// Plain data holder pairing a unit count with a challenge difficulty multiplier.
/// </summary>
public class ExtraChallengeDetails
{
    public int NumberOfUnits;
    public float ChallengeDifficultyMultiplier;
}
