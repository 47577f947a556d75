/// <summary>
/// Carries the source character, the Specter and Clone flags, and an optional spawn HP percentage,
/// which defaults to -1, for copying an existing unit.
/// </summary>
public class CopyOfExistingUnitDetails
{
	public Character OriginalCharacter;

	public bool Specter;

	public bool Clone;

	public float OnSpawnSetHPPercentageTo = -1f;

	public CopyOfExistingUnitDetails(Character c, bool Specter, bool Clone, float OnSpawnSetHPPercentageTo = -1f)
	{
		OriginalCharacter = c;
		this.Specter = Specter;
		this.Clone = Clone;
		this.OnSpawnSetHPPercentageTo = OnSpawnSetHPPercentageTo;
	}
}
