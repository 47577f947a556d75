/*
 * Singleton that tracks whether a key rebind is in progress and resets, saves and loads the
 * player's binding overrides for an InputActionAsset through ES3. KeyBindingStarted sets the flag
 * at once, while SetBindingAsInactive clears it only after the next frame, via a coroutine. Save
 * and load failures are logged, not thrown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class KeyBindingMenu : MonoBehaviour
{
    public static KeyBindingMenu instance;
    public InputActionAsset Player1KeyBindings;
    public bool KeyBindingIsActive;

    private void Awake()
    {
        // A second instance destroys its whole GameObject and keeps the first one as instance.
        if (instance != null)
        {
            Destroy(this.gameObject);
            return;
        }
        instance = this;
    }

    public void KeyBindingStarted()
    {
        KeyBindingIsActive = true;
    }

    public void SetBindingAsInactive()
    {
        StartCoroutine(ToggleOffKeybindActiveTag());
    }
    public IEnumerator ToggleOffKeybindActiveTag()
    {
        yield return null;//this coroutine allows us to toggle off the keybind activity after this specific call, ensuring that we don't accidentally press a button and activate a different function
        KeyBindingIsActive = false;
    }

    public void ResetAllBindings()
    {
        AudioManager.instance.PlayEffect("UI_Click");//assumes that this is called as part of a Menu
        // Removing the overrides in every action map brings back the asset's default bindings.
        foreach (var map in Player1KeyBindings.actionMaps)
        {
            map.RemoveAllBindingOverrides();
        }
    }

    public void SaveKeybindings()
    {
        try
        {
            // The old file is deleted first, so the save holds only the current overrides, stored
            // as JSON under the "rebinds" key.
            ES3Settings settings = new ES3Settings("Keybindings.es3", (ES3Settings)null); ES3.DeleteFile(settings);
            //serialize the keybindings as a json
            var rebinds = Player1KeyBindings.SaveBindingOverridesAsJson();
            ES3.Save<string>("rebinds", rebinds, settings);
            ES3.StoreCachedFile("Keybindings.es3");
            Debug.Log("Keybindings saved");
        }
        catch (System.Exception exception)
        {
            Debug.LogWarning("!!! WARNING !!! UNABLE TO SAVE Keybindings: " + exception);
            LogWriter.instance.AddToLog("!!! WARNING !!! UNABLE TO SAVE Keybindings: " + exception, true);
        }
        try
        {
            // This runs after saving even when the save failed, and any exception from refreshing
            // the tooltip headers is swallowed.
            TooltipManager.instance.UpdateComparisonTooltipHeaders();
        }
        catch { }
    }
    public void LoadKeyBindings()
    {
        try
        {
            ES3Settings settings = new ES3Settings("Keybindings.es3", (ES3Settings)null);
            ES3.CacheFile("Keybindings.es3");
            // A missing key yields the empty default, so no overrides are applied and the asset
            // keeps its defaults.
            string rebinds = ES3.Load<string>("rebinds", "", settings);
            if (!string.IsNullOrEmpty(rebinds))
            {
                Player1KeyBindings.LoadBindingOverridesFromJson(rebinds);
                Debug.Log("Keybindings loaded");
            }
        }
        catch (System.Exception exception)
        {
            Debug.LogWarning("!!! WARNING !!! UNABLE TO LOAD Keybindings: " + exception);
            LogWriter.instance.AddToLog("!!! WARNING !!! UNABLE TO LOAD Keybindings: " + exception, true);
        }
    }
}
