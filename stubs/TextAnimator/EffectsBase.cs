// Stand-in for TextAnimator's (Febucci) effects namespace: the game imports it and uses nothing from it.
namespace Febucci.UI.Effects
{
    public abstract class EffectsBase { }
}
