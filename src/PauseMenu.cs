/*
 * Runs the pause window and a shared confirmation dialog used both to quit and to abandon a run.
 * Which dialog was opened last sets SaveOnQuit, and QuitToMainMenu reads it either to save and
 * return to the main menu, or to give up the current fight or run.
 */
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;

public class PauseMenu : MonoBehaviour
{
	public static PauseMenu instance;

	public GameObject PauseWindow;
	public GameObject QuitConfirmation;
	public TextMeshProUGUI ConfirmationText;
	/// <summary>
	/// Set true by the quit dialog and false by the abandon dialog.
	/// </summary>
	public bool SaveOnQuit = true;
	
	void Awake()
	{
		if(instance != null) { Destroy(gameObject); return; }
		instance = this;
	}
	void Start()
	{
		SaveOnQuit = true;
	}

	public void TogglePause(bool toggle)
	{
	}

	public bool IsPauseMenuActive()
	{
		if(PauseWindow.activeSelf) { return true; }
		
		return false;
	}

	/// <summary>
	/// Flips the window first, then branches on its new state. Closing also hides the confirmation
	/// dialog.
	/// </summary>
	public void TogglePauseMenu()
	{
		PauseWindow.SetActive(!PauseWindow.activeSelf);

		if(PauseWindow.activeSelf)
		{
			AudioManager.instance.PlayEffect("UI_Click", 1f);

			TogglePause(true);
		}
		else
		{
			AudioManager.instance.PlayEffect("UI_Back", 1f);
			
			TogglePause(false);
			QuitConfirmation.SetActive(false);
		}
	}
	public void OpenOptions()
	{
		OptionsMenu.instance.ToggleOptionsMenu();
	}
	/// <summary>
	/// Resets SaveOnQuit to true on both open and close. The second line is shrunk with a
	/// TextMeshPro size tag, and its text depends on whether the Map scene is active.
	/// </summary>
	public void ToggleQuitConfirmationWindow()
	{
		SaveOnQuit = true;

		if(QuitConfirmation.activeSelf)
		{
			AudioManager.instance.PlayEffect("UI_Back", 1f);
		}
		else
		{
			AudioManager.instance.PlayEffect("UI_Click", 1f);

			string NewText = I2.Loc.LocalizationManager.GetTranslation("UI/PAUSEMENU_AreYouSure") + "\n\n<size=75%>";

			if(SceneManager.GetActiveScene().name == "Map") { NewText += I2.Loc.LocalizationManager.GetTranslation("UI/PAUSEMENU_ProgressSaved"); }
			else { NewText += I2.Loc.LocalizationManager.GetTranslation("UI/PAUSEMENU_ProgressNotSaved"); }

			NewText += "</size>";

			ConfirmationText.SetText(NewText);
		}

		QuitConfirmation.SetActive(!QuitConfirmation.activeSelf);
	}

	/// <summary>
	/// Uses the same dialog as the quit path but clears SaveOnQuit only when opening. Closing
	/// leaves it false until the quit dialog resets it.
	/// </summary>
	public void ToggleAbandonConfirmationWindow()
	{
		if(QuitConfirmation.activeSelf)
		{
			AudioManager.instance.PlayEffect("UI_Back", 1f);
		}
		else
		{
			AudioManager.instance.PlayEffect("UI_Click", 1f);

			SaveOnQuit = false;

			string NewText = I2.Loc.LocalizationManager.GetTranslation("UI/PAUSEMENU_AreYouSure") + "\n\n<size=75%>";

			NewText += I2.Loc.LocalizationManager.GetTranslation("UI/PAUSEMENU_RunLost");

			NewText += "</size>";

			ConfirmationText.SetText(NewText);
		}

		QuitConfirmation.SetActive(!QuitConfirmation.activeSelf);
	}

	/// <summary>
	/// TogglePauseMenu closes the pause window and, with it, the dialog. On the Map scene, the game
	/// is not saved while a treasure is unlooted, an event is active or the starter chest is
	/// available; the profile is saved either way.
	/// </summary>
	public void QuitToMainMenu()
	{
		TogglePauseMenu();

		if(SaveOnQuit)
		{	
			if(SceneManager.GetActiveScene().name == "Map")
			{
				bool SaveOnExit = true;

				if(ProgressManager.instance.CurrentMapNodeType == MapDotType.Treasure && ProgressManager.instance.CurrentTreasureNode_NotYetLooted) { SaveOnExit = false; }
				if(ProgressManager.instance.CurrentMapNodeType == MapDotType.Event && ProgressManager.instance.CurrentEventNode_ActiveEvent != 0) { SaveOnExit = false; }
				if(ProgressManager.instance.StarterChestAvailable) { SaveOnExit = false; }

				if(SaveOnExit) { SaveManager.instance.SaveGame(); }
			}

			SaveManager.instance.SaveProfile();

			ProgressManager.instance.EnterMainMenu();
		}
		else
		{
			if(SceneManager.GetActiveScene().name == "Battle")
			{
				// Setting the loss count one past the allowed number before returning to the map
				// marks this map's fights as lost.
				ProgressManager.instance.FightsLostThisMap = GlobalVariables.LossesAllowedPerMap + 1;
				ProgressManager.instance.EnterMapScene();
			}
			else
			{
				ProgressManager.instance.LoseRun(true);
			}
		}
	}

	/// <summary>
	/// Each call has its own try, so a failure in the first does not skip the second.
	/// </summary>
	public void DebugLogEntry()
	{
		Debug.Log("DEBUG TESTING ENTRY");
		try {MapSceneManager.instance.ToggleDebugButtons();}
		catch {}
		try {BattleSceneManager.instance.ToggleDebugButtons();}
		catch {}
	}
}
