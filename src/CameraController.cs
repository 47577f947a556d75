/*
 * Moves the single scene camera in four ways. Player scrolling eases the Y position toward a
 * clamped target through a per-frame coroutine. Scripted travel tweens to a point with DOTween and
 * blocks scrolling until it completes. Zoom sets the main camera's orthographic size and saves it
 * to player preferences. Shake jitters the position around a saved origin. Scrolling and travel
 * share MoveCameraTo and CameraScrollingAllowed, and repeated ShakeScreen calls add to one shared
 * remaining duration instead of starting new shakes.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CameraController : MonoBehaviour
{
    public static CameraController instance;

    private bool CameraScrollingAllowed;

    public float Y_Limit_Max;

    public float Y_Limit_Min;

    private Vector3 MoveCameraTo;

    private Coroutine CameraMovementRunning;

    public float DefaultCameraMovementSpeed;

    public bool CameraTravelOnGoing;

    private Vector3 initialPosition;

    private bool Shakestarted;

    private float ShakeDurationLeft;

    private void Awake()
    {
        // A second instance destroys its own game object and leaves the existing singleton in
        // place.
        if (instance != null)
        {
            Debug.LogWarning("More than one instance of CameraController found!");
            Object.Destroy(base.gameObject);
        }
        else
        {
            instance = this;
        }
    }

    private void Start()
    {
        MoveCameraTo = base.transform.position;
        DefaultCameraMovementSpeed = 5f;
        // Scrolling starts enabled only in the scene named "Map"; elsewhere it waits for
        // ToggleScrollingEnabled or a finished travel.
        if (SceneManager.GetActiveScene().name == "Map")
        {
            CameraScrollingAllowed = true;
        }
        else
        {
            CameraScrollingAllowed = false;
        }
    }

    public void ToggleScrollingEnabled(bool toggle)
    {
        CameraScrollingAllowed = toggle;
    }

    public void SetCameraYLimits(float min, float max)
    {
        Y_Limit_Min = min;
        Y_Limit_Max = max;
    }

    public void CameraShouldBeHere(Vector3 Position, float speed, float realdistance)
    {
        // Stops any scroll coroutine so it does not fight the tween over the transform; the
        // OnComplete callback turns scrolling back on.
        if (CameraMovementRunning != null)
        {
            StopCoroutine(CameraMovementRunning);
            CameraMovementRunning = null;
        }
        CameraScrollingAllowed = false;
        CameraTravelOnGoing = true;
        Ease easetype = Ease.InOutQuad;
        if (realdistance < 8f)
        {
            easetype = Ease.InOutSine;
        }
        // Duration is distance × 0.215 / speed, clamped to 2–6 seconds. At speed 1, a distance of
        // 40 gives 8.6 s, cut to 6. A distance of 5 gives about 1.1 s, raised to 2 and eased with
        // InOutSine because it is under 8.
        base.transform.DOMove(Position, Mathf.Clamp(realdistance * 0.215f / speed, 2f, 6f)).SetEase(easetype).OnComplete(delegate
        {
            CameraScrollingAllowed = true;
            CameraTravelOnGoing = false;
        });
    }

    public void ScrollCamera(bool up, float multiplier = 1f)
    {
        if (!CameraScrollingAllowed)
        {
            return;
        }
        // Scroll input is ignored while any of these overlay windows is open.
        if (ShopManager.instance.ShopMainObject.activeSelf || TreasureChest.instance.TreasureSection.activeSelf || BattlePreviewManager.instance.MainBattlePreview.activeSelf || MapEventManager.instance.EventContainerAlpha.gameObject.activeSelf || PlayerProgressUI.instance.PlayerProgressMainObject.activeSelf || PauseMenu.instance.PauseWindow.activeSelf)
        {
            return;
        }
        // With no scroll in progress the target restarts from the real position; during a scroll,
        // further calls stack onto the pending target.
        if (CameraMovementRunning == null)
        {
            MoveCameraTo = base.transform.position;
        }
        // Each step moves 2 × multiplier units. With a target y of 10 and limits 0–11, scrolling
        // up gives 12, which is clamped to 11.
        float num = ((!up) ? (-2f * multiplier) : (2f * multiplier));
        MoveCameraTo = new Vector3(MoveCameraTo.x, Mathf.Clamp(MoveCameraTo.y + num, Y_Limit_Min, Y_Limit_Max), MoveCameraTo.z);
        if (CameraMovementRunning == null)
        {
            CameraMovementRunning = StartCoroutine(MoveCamera());
        }
    }

    public void AdjustCameraZoomLevel(bool Up)
    {
        // Adds or subtracts one zoom step from the current orthographic size and rounds the result
        // before applying and saving it.
        int num = (Up ? GlobalVariables.MapSceneCameraZoomStep : (-GlobalVariables.MapSceneCameraZoomStep));
        AdjustCameraZoomLevel(Mathf.RoundToInt(Camera.main.orthographicSize + (float)num));
    }

    public void AdjustCameraZoomLevel(int newvalue)
    {
        Camera.main.orthographicSize = newvalue;
        PlayerPreferences.instance.LatestMapZoomLevel = newvalue;
    }

    private IEnumerator MoveCamera()
    {
        while (true)
        {
            float num = Vector3.Distance(base.transform.position, MoveCameraTo);
            if (num < 0.01f)
            {
                break;
            }
            // Speed is proportional to the remaining distance, clamped to 0.01–100, so the camera
            // slows as it nears the target.
            float num2 = DefaultCameraMovementSpeed * Mathf.Clamp(num, 0.01f, 100f) * Time.deltaTime;
            base.transform.position = Vector3.MoveTowards(base.transform.position, MoveCameraTo, num2);
            yield return null;
        }
        // Clearing the handle makes the next ScrollCamera start from the actual position and
        // launch a new coroutine.
        CameraMovementRunning = null;
    }

    public void ShakeScreen(float ShakeDuration, float Intensity)
    {
        // Durations add up to a cap of 10. The routine subtracts 5 × deltaTime per frame, so one
        // unit lasts about 0.2 seconds.
        ShakeDurationLeft = Mathf.Clamp(ShakeDurationLeft + ShakeDuration, 0f, 10f);
        if (!Shakestarted)
        {
            // The origin is captured only when no shake is running, so overlapping shakes all
            // return to the first saved position.
            initialPosition = base.transform.position;
            StartCoroutine(ShakeScreenRoutine(Intensity));
        }
    }

    private IEnumerator ShakeScreenRoutine(float Intensity)
    {
        if (Shakestarted)
        {
            yield break;
        }
        // With shake turned off in preferences, the routine exits before setting Shakestarted and
        // leaves the position untouched.
        if (!PlayerPreferences.instance.ScreenShakeEnabled)
        {
            yield break;
        }
        Shakestarted = true;
        while (ShakeDurationLeft > 0f)
        {
            // Each frame the camera is offset by a random point within a circle of radius
            // Intensity around the saved origin.
            base.transform.localPosition = initialPosition + (Vector3)Random.insideUnitCircle * Intensity;
            ShakeDurationLeft -= Time.deltaTime * 5f;
            yield return null;
        }
        ShakeDurationLeft = 0f;
        base.transform.localPosition = initialPosition;
        Shakestarted = false;
    }
}
