/*
 * Routes Input System action callbacks to gameplay and UI singletons, filtering each one by the
 * active scene, the current turn state and whether the pause menu is open. The scene is tracked as
 * an enum, set once in Start from the active scene's name and again on every sceneLoaded event, so
 * handlers compare an enum instead of strings. Most handlers act only on the started phase, which
 * gives one action per press. A left-button drag on the map is split between LeftMouseAction,
 * which records the start position and sets a flag, and FixedUpdate, which turns vertical mouse
 * movement into camera scrolling while the flag holds. Cancel and right-click walk a priority
 * chain that closes the topmost open layer first.
 */
using UnityEngine;
using System;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;

public class PlayerInputReceiver : MonoBehaviour
{
    /// <summary>
    /// Single live receiver that other code can reach; Awake keeps the first one and destroys the
    /// GameObject of any later copy.
    /// </summary>
    public static PlayerInputReceiver instance;

    /// <summary>
    /// Set only for scene names "Battle", "Map" and "MainMenu"; a scene with any other name leaves
    /// the previous value in place.
    /// </summary>
    ActiveScene CurrentlyActiveScene;

    /// <summary>
    /// Asset that GetKeyBindingNameForAction searches by action name.
    /// </summary>
    public InputActionAsset Keybindings;

    /// <summary>
    /// Shared between LeftMouseAction, which sets it on a map press and clears it on release, and
    /// FixedUpdate, which scrolls only while it is set; OnSceneLoaded also clears it.
    /// </summary>
    bool LeftMouseDraggingActive;
    /// <summary>
    /// Screen position from the previous physics step. FixedUpdate measures each delta from it, and
    /// LeftMouseAction resets it at press time.
    /// </summary>
    Vector2 LastMousePosition;

    void Awake()
    {
        // A later copy is destroyed instead of replacing the stored instance, so other scripts
        // keep talking to the first receiver.
        if (instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // The subscription lets OnSceneLoaded update the scene enum for scenes loaded after this
        // object starts. The name check below covers the scene that is already open.
        SceneManager.sceneLoaded += OnSceneLoaded;
        string ActiveSceneName = SceneManager.GetActiveScene().name;
        if(ActiveSceneName == "Battle")
        {
            CurrentlyActiveScene = ActiveScene.Battle;
        }
        else if(ActiveSceneName == "Map")
        {
            CurrentlyActiveScene = ActiveScene.Map;
        }
        else if (ActiveSceneName == "MainMenu")
        {
            CurrentlyActiveScene = ActiveScene.MainMenu;
        }
    }

    void FixedUpdate()
    {
        if(LeftMouseDraggingActive)
        {
            Vector2 mouselocation = Mouse.current.position.ReadValue();
            // Positive y means the pointer moved up the screen, because Input System mouse
            // positions grow upward.
            Vector2 deltaposition = mouselocation - LastMousePosition;
            // Stored even when the delta falls inside the dead zone below, so slow drift is
            // measured step by step and never builds up into one large jump.
            LastMousePosition = mouselocation;

            // Moves of 1.5 pixels or less per step are ignored. The scroll amount is the absolute
            // pixel delta times the step time: a 10-pixel upward move with a 0.02 s fixed step
            // scrolls by 0.2 with the flag false. MoveDown passes false as well, so dragging up
            // scrolls the same way as the down key.
            if(deltaposition.y > 1.5f)
            {
                CameraController.instance.ScrollCamera(false, Mathf.Abs(deltaposition.y) * Time.deltaTime);
            }
            else if(deltaposition.y < -1.5f)
            {
                CameraController.instance.ScrollCamera(true, Mathf.Abs(deltaposition.y) * Time.deltaTime);
            }
        }
    }

    /// <summary>
    /// Runs on every scene load after Start has subscribed it, keeping the scene enum in step with
    /// the loaded scene's name.
    /// </summary>
    void OnSceneLoaded(Scene scene, LoadSceneMode mode) //Waits until the scene is loaded, ready to execute this function.
    {
        if (scene.name == "Battle")
        {
            CurrentlyActiveScene = ActiveScene.Battle;
        }
        else if (scene.name == "Map")
        {
            CurrentlyActiveScene = ActiveScene.Map;
        }
        else if (scene.name == "MainMenu")
        {
            CurrentlyActiveScene = ActiveScene.MainMenu;
        }

        // LeftMouseAction clears the flag only while the map is active. Without this reset, a drag
        // still held when leaving the map would keep FixedUpdate scrolling in the next scene.
        LeftMouseDraggingActive = false;
    }

    /// <summary>
    /// Builds a readable label for one binding of a named action, then swaps in localized text when
    /// a translation exists. OnlyFirstBinding matters only when LongName is false. Controller picks
    /// binding index 1 instead of 0, but it has no effect when both flags are false, because that
    /// call returns the display string of the whole action.
    /// </summary>
    public string GetKeyBindingNameForAction(string ActionName, bool OnlyFirstBinding = true, bool LongName = true, bool Controller = false)
    {
        string Result = "";
        InputAction Action = Keybindings.FindAction(ActionName);

        int bindingIndex = 0;
        if(Controller)
        {
            bindingIndex = 1;
        }

        if (LongName)
        {
            Result = Action.GetBindingDisplayString(bindingIndex, InputBinding.DisplayStringOptions.DontUseShortDisplayNames);
        }
        else
        {
            if(OnlyFirstBinding) Result = Action.GetBindingDisplayString(bindingIndex, InputBinding.DisplayStringOptions.DontIncludeInteractions);
            else Result = Action.GetBindingDisplayString();
        }



        // The display string becomes the lookup key, so a binding shown as "Space" is looked up
        // under "KEYBINDING/Space". With no translation, or a null one, the raw display string is
        // returned.
        if(I2.Loc.LocalizationManager.TryGetTranslation("KEYBINDING/" + Result, out var translation))
        {
            if (translation != null)
            {
                Result = translation;
            }
        }

        return Result;
    }

    /// <summary>
    /// All move handlers share one guard set: battle scene, player turn, press start and pause menu
    /// closed. Each then passes one direction to the battle manager. A held key issues only one
    /// command, because only the started phase gets through.
    /// </summary>
    public void MoveLeft(InputAction.CallbackContext value)
    {
        if (CurrentlyActiveScene != ActiveScene.Battle) return;
        if (CanPlayerControlUnit() == false) return;
        if (value.started == false) return;
        if (PauseMenu.instance.IsPauseMenuActive() == true) return;

        UnitBattleManager.instance.MoveCommandGivenForUnit(Direction.Left);
    }

    /// <summary>
    /// Up and down also serve the map. There, each press scrolls the camera by a fixed 3, with true
    /// for up, before any battle check runs.
    /// </summary>
    public void MoveUp(InputAction.CallbackContext value)
    {
        if (value.started == false) return;

        if (CurrentlyActiveScene == ActiveScene.Map)
        {
            CameraController.instance.ScrollCamera(true, 3f);
            return;
        }
        if (CurrentlyActiveScene != ActiveScene.Battle) return;
        if (CanPlayerControlUnit() == false) return;
        if (PauseMenu.instance.IsPauseMenuActive() == true) return;

        UnitBattleManager.instance.MoveCommandGivenForUnit(Direction.Up);
    }

    public void MoveRight(InputAction.CallbackContext value)
    {
        if (CurrentlyActiveScene != ActiveScene.Battle) return;
        if (CanPlayerControlUnit() == false) return;
        if (value.started == false) return;
        if (PauseMenu.instance.IsPauseMenuActive() == true) return;

        UnitBattleManager.instance.MoveCommandGivenForUnit(Direction.Right);
    }

    public void MoveDown(InputAction.CallbackContext value)
    {
        if (value.started == false) return;

        if (CurrentlyActiveScene == ActiveScene.Map)
        {
            CameraController.instance.ScrollCamera(false, 3f);
            return;
        }
        if (CurrentlyActiveScene != ActiveScene.Battle) return;
        if (CanPlayerControlUnit() == false) return;
        if (PauseMenu.instance.IsPauseMenuActive() == true) return;

        UnitBattleManager.instance.MoveCommandGivenForUnit(Direction.Down);
    }

    public void MoveLeftUp(InputAction.CallbackContext value)
    {
        if (CurrentlyActiveScene != ActiveScene.Battle) return;
        if (CanPlayerControlUnit() == false) return;
        if (value.started == false) return;
        if (PauseMenu.instance.IsPauseMenuActive() == true) return;

        UnitBattleManager.instance.MoveCommandGivenForUnit(Direction.LeftUp);
    }

    public void MoveRightUp(InputAction.CallbackContext value)
    {
        if (CurrentlyActiveScene != ActiveScene.Battle) return;
        if (CanPlayerControlUnit() == false) return;
        if (value.started == false) return;
        if (PauseMenu.instance.IsPauseMenuActive() == true) return;

        UnitBattleManager.instance.MoveCommandGivenForUnit(Direction.RightUp);
    }

    public void MoveRightDown(InputAction.CallbackContext value)
    {
        if (CurrentlyActiveScene != ActiveScene.Battle) return;
        if (CanPlayerControlUnit() == false) return;
        if (value.started == false) return;
        if (PauseMenu.instance.IsPauseMenuActive() == true) return;

        UnitBattleManager.instance.MoveCommandGivenForUnit(Direction.RightDown);
    }

    public void MoveLeftDown(InputAction.CallbackContext value)
    {
        if (CurrentlyActiveScene != ActiveScene.Battle) return;
        if (CanPlayerControlUnit() == false) return;
        if (value.started == false) return;
        if (PauseMenu.instance.IsPauseMenuActive() == true) return;

        UnitBattleManager.instance.MoveCommandGivenForUnit(Direction.LeftDown);
    }

    /// <summary>
    /// Passing the turn goes through the same move-command path, using Direction.PassTurn.
    /// </summary>
    public void MovePass(InputAction.CallbackContext value)
    {
        if (CurrentlyActiveScene != ActiveScene.Battle) return;
        if (CanPlayerControlUnit() == false) return;
        if (value.started == false) return;
        if (PauseMenu.instance.IsPauseMenuActive() == true) return;

        UnitBattleManager.instance.MoveCommandGivenForUnit(Direction.PassTurn);
    }

    /// <summary>
    /// An open comparison tooltip takes precedence in every scene and is cycled forward instead of
    /// confirming. Otherwise confirming applies only in battle, on the player's turn, with the
    /// pause menu closed and targeting already active.
    /// </summary>
    public void Confirm(InputAction.CallbackContext value)
    {
        if (value.started == false) return;
        if (TooltipManager.instance.IsComparisonTooltipActive() == true)
        {
            TooltipManager.instance.CycleComparisonTooltip(true);
            return;
        }
        
        if (CurrentlyActiveScene != ActiveScene.Battle) return;
        if (CanPlayerControlUnit() == false) return;
        if (PauseMenu.instance.IsPauseMenuActive() == true) return;

        if(UnitTargetingVisualizer.instance.TargetingActive == true)
        {
            UnitTargetingVisualizer.instance.ConfirmSelection();
        }
    }

    /// <summary>
    /// Closes the topmost layer on each press, checking open windows first and scene-specific
    /// states second. Each branch that handles the press returns; only presses left unhandled fall
    /// through to the pause-menu toggle at the end.
    /// </summary>
    public void CancelAction(InputAction.CallbackContext value)
    {
        if (value.started == false) return;

        // Input during a scene transition is dropped entirely.
        if (SceneTransitionVisuals.instance.SceneChangeOngoing == true) return;

        if(TutorialManager.instance.ArchiveMainObject.activeSelf == true)
        {
            TutorialManager.instance.ToggleTutorialArchive();
            return;
        }
        else if(OptionsMenu.instance.OptionsWindow.activeSelf == true)
        {
            // Inside the options menu, cancel backs out of the keybinding window first. While a
            // key binding is active, cancel does nothing there.
            if(OptionsMenu.instance.KeybindingsWindow.activeSelf == true)
            {
                if(KeyBindingMenu.instance.KeyBindingIsActive == false)
                {
                    OptionsMenu.instance.ToggleKeyBindingsMenu();
                }
            }
            else
            {
                OptionsMenu.instance.ToggleOptionsMenu();
            }
            return;
        }
        else if(PauseMenu.instance.IsPauseMenuActive() == true)
        {
            // The pause menu is open at this point, so the toggle closes it.
            PauseMenu.instance.TogglePauseMenu();
            return;
        }
        else if(PlayerProgressUI.instance.PlayerProgressMainObject.activeSelf == true)
        {
            // Progress-screen modes close one press at a time: sell mode first, then consumable
            // mode, then the level-up window, and the screen itself last.
            if(PlayerProgressUI.instance.SellModeActive == true)
            {
                PlayerProgressUI.instance.DeactivateInventorySellMode();
                return;
            }
            else if (PlayerProgressUI.instance.ConsumableItemModeActive == true)
            {
                PlayerProgressUI.instance.DeactivateConsumableItemUseMode();
                return;
            }
            else if (CharacterLevelUpRewardScript.instance.LevelUpRewardWindow.activeSelf == true)
            {
                CharacterLevelUpRewardScript.instance.HideLevelUpWindow();
                return;
            }
            else
            {
                PlayerProgressUI.instance.ClosePlayerProgressUI();
                return;
            }
        }
        else if (CurrentlyActiveScene == ActiveScene.Battle)
        {
            // With a skill selected on the player's turn, cancel drops its targeting. With no
            // skill selected, control falls through to the end and opens the pause menu.
            if(TurnHandler.instance.CurrentTurnState == TurnState.HumanPlayerCanAct)
            {
                if(SkillController.instance.CurrentlyActiveSkill != null)
                {
                    SkillController.instance.ClearTargetingForSkill(true);
                    return;
                }
            }
        }
        else if (CurrentlyActiveScene == ActiveScene.Map)
        {
            if (ShopManager.instance.ShopMainObject.activeSelf == true)
            {
                ShopManager.instance.CloseShop();
                return;
            }
            else if(ProgressManager.instance.GameJustEnded == true)
            {
                return;
            }
        }
        else if (CurrentlyActiveScene == ActiveScene.MainMenu)
        {
            // In the main menu cancel never opens the pause menu. It closes the new-game panel, or
            // closes the credits panel through the credits button handler, or does nothing.
            if (NewGameMenu.instance.NewGamePanel.activeSelf == true)
            {
                NewGameMenu.instance.ToggleNewGameMenu();
                return;
            }
            else
            {
                if(MainMenu.instance.CreditsPanel.activeSelf == true)
                {
                    MainMenu.instance.CreditsButtonPressed();
                }

                return;
            }
        }

        // The pause-menu branch above returns whenever the menu is open, so reaching this call
        // opens it.
        PauseMenu.instance.TogglePauseMenu();
    }

    /// <summary>
    /// A lighter form of cancel. It always closes tooltips first, then exits progress-screen modes
    /// or clears battle targeting, but it never closes whole windows or opens the pause menu.
    /// </summary>
    public void RightMouse(InputAction.CallbackContext value)
    {
        if (value.started == false) return;
        if (PauseMenu.instance.IsPauseMenuActive() == true) return;

        TooltipManager.instance.ForceCloseAllTooltips();

        if (PlayerProgressUI.instance.PlayerProgressMainObject.activeSelf == true)
        {
            if (PlayerProgressUI.instance.SellModeActive == true)
            {
                PlayerProgressUI.instance.DeactivateInventorySellMode();
                return;
            }
            else if (PlayerProgressUI.instance.ConsumableItemModeActive == true)
            {
                PlayerProgressUI.instance.DeactivateConsumableItemUseMode();
                return;
            }
        }
        else if (CurrentlyActiveScene == ActiveScene.Battle)
        {
            if (TurnHandler.instance.CurrentTurnState == TurnState.HumanPlayerCanAct)
            {
                // Targeting stays in place while the skill is in preview mode.
                if (SkillController.instance.CurrentlyActiveSkill != null && SkillController.instance.PreviewModeOn == false)
                {
                    SkillController.instance.ClearTargetingForSkill(true);
                }
            }
        }
    }

    /// <summary>
    /// Skill hotkeys 1 to 4 map to SkillButtons indices 0 to 3. Each toggles its button's skill,
    /// passing the button along, and only when the button's GameObject is active.
    /// </summary>
    public void Skill1(InputAction.CallbackContext value)
    {
        if (value.started == false) return;
        if (PauseMenu.instance.IsPauseMenuActive() == true) return;

        if (CurrentlyActiveScene == ActiveScene.Battle)
        {
            if (TurnHandler.instance.CurrentTurnState == TurnState.HumanPlayerCanAct)
            {
                if (UIBattleSceneManager.instance.SkillButtons[0].gameObject.activeSelf == true)
                {
                    SkillController.instance.ToggleActivationForSkill(UIBattleSceneManager.instance.SkillButtons[0].CurrentSkill, UIBattleSceneManager.instance.SkillButtons[0]);
                }   
            }
        }
    }
    public void Skill2(InputAction.CallbackContext value)
    {
        if (value.started == false) return;
        if (PauseMenu.instance.IsPauseMenuActive() == true) return;

        if (CurrentlyActiveScene == ActiveScene.Battle)
        {
            if (TurnHandler.instance.CurrentTurnState == TurnState.HumanPlayerCanAct)
            {
                if (UIBattleSceneManager.instance.SkillButtons[1].gameObject.activeSelf == true)
                {
                    SkillController.instance.ToggleActivationForSkill(UIBattleSceneManager.instance.SkillButtons[1].CurrentSkill, UIBattleSceneManager.instance.SkillButtons[1]);
                }  
            }
        }
    }
    public void Skill3(InputAction.CallbackContext value)
    {
        if (value.started == false) return;
        if (PauseMenu.instance.IsPauseMenuActive() == true) return;

        if (CurrentlyActiveScene == ActiveScene.Battle)
        {
            if (TurnHandler.instance.CurrentTurnState == TurnState.HumanPlayerCanAct)
            {
                if (UIBattleSceneManager.instance.SkillButtons[2].gameObject.activeSelf == true)
                {
                    SkillController.instance.ToggleActivationForSkill(UIBattleSceneManager.instance.SkillButtons[2].CurrentSkill, UIBattleSceneManager.instance.SkillButtons[2]);
                }  
            }
        }
    }
    public void Skill4(InputAction.CallbackContext value)
    {
        if (value.started == false) return;
        if (PauseMenu.instance.IsPauseMenuActive() == true) return;

        if (CurrentlyActiveScene == ActiveScene.Battle)
        {
            if (TurnHandler.instance.CurrentTurnState == TurnState.HumanPlayerCanAct)
            {
                if (UIBattleSceneManager.instance.SkillButtons[3].gameObject.activeSelf == true)
                {
                    SkillController.instance.ToggleActivationForSkill(UIBattleSceneManager.instance.SkillButtons[3].CurrentSkill, UIBattleSceneManager.instance.SkillButtons[3]);
                }
            }
        }
    }
    public void Item1(InputAction.CallbackContext value)
    {
        if (value.started == false) return;
        if (PauseMenu.instance.IsPauseMenuActive() == true) return;

        if (CurrentlyActiveScene != ActiveScene.Battle) return;
        if (TurnHandler.instance.CurrentTurnState != TurnState.HumanPlayerCanAct) return;
        // The null-conditional yields null when no unit holds the turn, which ends the handler.
        Character player = TurnHandler.instance.UnitWithTurn?.CharacterDetails;
        if (player == null) return;

        // Returns a nullable pair: the first value is the skill and the second an index into
        // ItemSlots. A result of (skill, 2) toggles that skill against ItemSlots[2]; on null
        // nothing happens.
        var slot = player.GetEquippedItemSkill(InventoryIndexReference.Item1);
        if(slot != null)
        {
            SkillController.instance.ToggleActivationForSkill(slot.Value.Item1, UIBattleSceneManager.instance.ItemSlots[slot.Value.Item2]);
        }
    }
    public void Item2(InputAction.CallbackContext value)
    {
        if (value.started == false) return;
        if (PauseMenu.instance.IsPauseMenuActive() == true) return;

        if (CurrentlyActiveScene != ActiveScene.Battle) return;
        if (TurnHandler.instance.CurrentTurnState != TurnState.HumanPlayerCanAct) return;
        Character player = TurnHandler.instance.UnitWithTurn?.CharacterDetails;
        if (player == null) return;

        var slot = player.GetEquippedItemSkill(InventoryIndexReference.Item2);
        if (slot != null)
        {
            SkillController.instance.ToggleActivationForSkill(slot.Value.Item1, UIBattleSceneManager.instance.ItemSlots[slot.Value.Item2]);
        }
    }
    public void Item3(InputAction.CallbackContext value)
    {
        if (value.started == false) return;
        if (PauseMenu.instance.IsPauseMenuActive() == true) return;

        if (CurrentlyActiveScene != ActiveScene.Battle) return;
        if (TurnHandler.instance.CurrentTurnState != TurnState.HumanPlayerCanAct) return;
        Character player = TurnHandler.instance.UnitWithTurn?.CharacterDetails;
        if (player == null) return;

        var slot = player.GetEquippedItemSkill(InventoryIndexReference.Item3);
        if (slot != null)
        {
            SkillController.instance.ToggleActivationForSkill(slot.Value.Item1, UIBattleSceneManager.instance.ItemSlots[slot.Value.Item2]);
        }
    }
    public void Item4(InputAction.CallbackContext value)
    {
        if (value.started == false) return;
        if (PauseMenu.instance.IsPauseMenuActive() == true) return;

        if (CurrentlyActiveScene != ActiveScene.Battle) return;
        if (TurnHandler.instance.CurrentTurnState != TurnState.HumanPlayerCanAct) return;
        Character player = TurnHandler.instance.UnitWithTurn?.CharacterDetails;
        if (player == null) return;

        var slot = player.GetEquippedItemSkill(InventoryIndexReference.Item4);
        if (slot != null)
        {
            SkillController.instance.ToggleActivationForSkill(slot.Value.Item1, UIBattleSceneManager.instance.ItemSlots[slot.Value.Item2]);
        }
    }

    /// <summary>
    /// The racial skill uses its own button with the same checks as the numbered skills.
    /// </summary>
    public void SkillRacial(InputAction.CallbackContext value)
    {
        if (value.started == false) return;
        if (PauseMenu.instance.IsPauseMenuActive() == true) return;

        if (CurrentlyActiveScene == ActiveScene.Battle)
        {
            if (TurnHandler.instance.CurrentTurnState == TurnState.HumanPlayerCanAct)
            {
                if (UIBattleSceneManager.instance.RacialSkillButton.gameObject.activeSelf == true)
                {
                    SkillController.instance.ToggleActivationForSkill(UIBattleSceneManager.instance.RacialSkillButton.CurrentSkill, UIBattleSceneManager.instance.RacialSkillButton);
                }
            }
        }
    }

    /// <summary>
    /// The scroll sign picks the direction: positive gives true, zero or negative gives false. An
    /// open comparison tooltip is cycled in any scene; otherwise, on the map, the camera scrolls by
    /// 1 per event.
    /// </summary>
    public void MouseScroll(InputAction.CallbackContext value)
    {
        if (value.started == false) return;
        if (PauseMenu.instance.IsPauseMenuActive() == true) return;

        if (TooltipManager.instance.IsComparisonTooltipActive() == true)
        {
            TooltipManager.instance.CycleComparisonTooltip(value.ReadValue<float>() > 0 ? true : false);
        }
        else if (CurrentlyActiveScene == ActiveScene.Map)
        {
            CameraController.instance.ScrollCamera(value.ReadValue<float>() > 0 ? true : false, 1f);
        }
    }

    /// <summary>
    /// The player has control only when the turn state is HumanPlayerCanAct. The move and confirm
    /// handlers use this check.
    /// </summary>
    private bool CanPlayerControlUnit()
    {
        if(TurnHandler.instance.CurrentTurnState == TurnState.HumanPlayerCanAct)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Grid toggling works only in battle and is ignored while paused.
    /// </summary>
    public void ToggleGridButton(InputAction.CallbackContext value)
    {
        if (value.started == false) return;
        if (CurrentlyActiveScene != ActiveScene.Battle) return;
        if (PauseMenu.instance.IsPauseMenuActive() == true) return;

        UIBattleSceneManager.instance.ToggleVisualGrid();
    }

    /// <summary>
    /// Flips the stored preference and copies it into TooltipManager. It then closes open tooltips
    /// when disabling, or reopens a stored tooltip when enabling, and refreshes the on-screen
    /// indicator either way.
    /// </summary>
    public void ToggleTooltips(InputAction.CallbackContext value)
    {
        if (value.started == false) return;
        if (CurrentlyActiveScene != ActiveScene.Battle) return;
        if (PauseMenu.instance.IsPauseMenuActive() == true) return;

        PlayerPreferences.instance.DisableTooltipsOnBattlefield = !PlayerPreferences.instance.DisableTooltipsOnBattlefield;
        TooltipManager.instance.BattlefieldTooltipsDisabled = PlayerPreferences.instance.DisableTooltipsOnBattlefield;
        
        if (PlayerPreferences.instance.DisableTooltipsOnBattlefield == true)
        {
            TooltipManager.instance.ForceCloseAllTooltips();
        }
        else
        {
            TooltipManager.instance.OpenStoredTooltipIfViable();
        }

        UIBattleSceneManager.instance.UpdateTooltipIndicator();
    }

    /// <summary>
    /// Hold-to-show for when battlefield tooltips are turned off. Unlike most handlers it reacts to
    /// both press and release: tooltips turn on at started and off again at canceled. Any other
    /// phase only refreshes the indicator.
    /// </summary>
    public void ShowTooltipsWhenPressed(InputAction.CallbackContext value)
    {
        if (PlayerPreferences.instance.DisableTooltipsOnBattlefield == false) return;
        if (CurrentlyActiveScene != ActiveScene.Battle) return;
        if (PauseMenu.instance.IsPauseMenuActive() == true) return;

        if (value.started == true)
        {
            TooltipManager.instance.BattlefieldTooltipsDisabled = false;
            TooltipManager.instance.OpenStoredTooltipIfViable();
        }
        else if(value.canceled == true)
        {
            TooltipManager.instance.BattlefieldTooltipsDisabled = true;
            TooltipManager.instance.ForceCloseAllTooltips();
        }

        UIBattleSceneManager.instance.UpdateTooltipIndicator();
    }

    /// <summary>
    /// Starts and stops the map drag that FixedUpdate reads. In other scenes this handler ignores
    /// the button.
    /// </summary>
    public void LeftMouseAction(InputAction.CallbackContext value)
    {
        if (CurrentlyActiveScene == ActiveScene.Map)
        {
            if (value.started == true)
            {
                // A press while a tutorial is on screen never starts a drag.
                if (TutorialManager.instance.IsThereAnActiveTutorialOnScreen() == true) return;

                // Seeding the position at press time keeps the first FixedUpdate delta from
                // counting movement made before the press.
                LastMousePosition = Mouse.current.position.ReadValue();
                LeftMouseDraggingActive = true;
            }
            else if (value.canceled == true)
            {
                LeftMouseDraggingActive = false;
            }
        }
    }
}
