using System.Collections.Generic;
using UnityEngine;

// What this script do:
// It is a script to keep track of important animation ongoing in the scene, 
// so inputs can be blocked from player while this is running.
public class AnimationController : MonoBehaviour
{
    public static AnimationController instance = null;

    public List<AnimationType> OngoingAnimations = new List<AnimationType>();

    private void Awake()
    {
        // The first instance to wake stays as the shared one; any later copy destroys its whole
        // game object, not just this component.
        if (instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
        }
    }

    public void AddToImportantAnimationList(AnimationType NewAnimation)
	{
        OngoingAnimations.Add(NewAnimation);
    }

    public void RemoveFromImportantAnimationList(AnimationType NewAnimation)
    {
        // List.Remove drops only the first matching entry, so an animation added twice must be
        // removed twice; removing one not in the list does nothing.
        OngoingAnimations.Remove(NewAnimation);
    }

    public bool AreThereImportantAnimationsRunning()
	{
        // Any entry at all means input should stay blocked.
        if (OngoingAnimations.Count > 0)
		{
            return true;
		}
        else
		{
            return false;
		}
	}

    public int HowManyAnimationsAreRunning()
	{
        return OngoingAnimations.Count;
	}

    public void DebugPrintActiveAnimations()
	{
        foreach (AnimationType animation in OngoingAnimations)
		{
            Debug.Log(animation);
		}
	}
}
