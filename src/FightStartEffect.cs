/// <summary>
/// Serializable record of one fight-start effect, holding its type, an integer value and a
/// polarity, all set by the constructor.
/// </summary>
[System.Serializable]
public class FightStartEffect
{
    public FightStartEffecType type;
    public int value;
    public InteractionPolarity polarity;

    public FightStartEffect(FightStartEffecType type, int value, InteractionPolarity polarity)
    {
        this.type = type;
        this.value = value;
        this.polarity = polarity;
    }
}
