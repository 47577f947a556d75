/*
 * Animates a UI glow image by spinning it and pulsing a shader alpha along a sine wave. Awake
 * gives the Image its own material copy, so the per-frame alpha writes stay local. OnEnable
 * randomizes the start angle, timer phase and noise scale so that several glows drift out of sync.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemRarityGlow : MonoBehaviour
{
	Image Glow;
	Material GlowMaterial;
	public Vector3 RotateSpeed;
	public float GlowSpeed;
	int AlphaFade;
	int NoiseScale;
	float RunningTimer = 0;

	public float SineFloor = 0.5f;
	public float SineScaling = 0.5f;

    private void Awake()
    {
		Glow = GetComponent<Image>();
		AlphaFade = Shader.PropertyToID("_SmokeAlpha");
		NoiseScale = Shader.PropertyToID("_SmokeNoiseScale");

		var currentMat = Glow.material;
		Glow.material = Instantiate(currentMat);
		GlowMaterial = Glow.material;
    }

    private void OnEnable()
    {
		transform.localEulerAngles = new Vector3(0, 0, Random.Range(0, 360));
		RunningTimer = Random.Range(0, 100);

		GlowMaterial.SetFloat(NoiseScale, Random.Range(0.4f, 0.5f));
    }

	public void AdjustColor(Color newColor)
    {
		Glow.color = newColor;
    }

    private void Update()
    {
		RunningTimer += Time.deltaTime;
		transform.Rotate(Time.deltaTime * RotateSpeed);

		// With the defaults, the alpha swings between 0 and 1 (0.5 ± 0.5).
		GlowMaterial.SetFloat(AlphaFade, SineFloor + Mathf.Sin(RunningTimer * GlowSpeed) * SineScaling);
	}
}
