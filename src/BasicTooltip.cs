/*
 * Fills and positions one tooltip panel from an ITooltippable, then shows or hides it.
 * ShowThisTooltip sets the text fields, optional image, link to another tooltip, mini icon links,
 * comparison panel and child tooltips, then picks a pivot and an offset from the opener and fades
 * in. The pivot is shared through TooltipManager.instance.PivotOfCurrentTooltip, which each call
 * reads and then overwrites. Both fade coroutines share ActiveFade, so starting one stops the
 * other. Start must run before ShowThisTooltip, since it caches the CanvasGroup and layout
 * components the other methods use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Febucci.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BasicTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	private void Start()
	{
		TooltipAlpha = GetComponent<CanvasGroup>();
		LayoutGroup = GetComponent<HorizontalLayoutGroup>();
		TooltipRect = GetComponent<RectTransform>();
		DefaultSpacing = LayoutGroup.spacing;
		DefaultSpacing2 = 0f;
		TooltipAlpha.alpha = 0f;
		TextLink.name += base.name;
		TooltipOpenersInThisTooltip.Add(TextLink.GetComponent<ITooltipOpener>());
		// Requires at least two entries in TextFields; the second text field is also collected as
		// an opener.
		TooltipOpenersInThisTooltip.Add(TextFields[1].GetComponent<ITooltipOpener>());
		foreach (TooltipIconLink tooltipIconLink in IconLinksInThisTooltip)
		{
			TooltipOpenersInThisTooltip.Add(tooltipIconLink);
		}
		if (ComparisonTooltip != null)
		{
			ComparisonTooltipRect = ComparisonTooltip.GetComponent<RectTransform>();
			// Offset used when the comparison panel sits on the left side: at scale 1 it is 264 -
			// 178 = 86, at scale 0.5 it is 132 - 178 = -46.
			ComparisonTooltipOffset = 264f * ComparisonTooltipRect.localScale.x - 178f;
			ComparisonTooltipAlpha = ComparisonTooltipRect.GetComponent<CanvasGroup>();
		}
	}

	public void ShowThisTooltip(ITooltippable description, Vector2 position, Vector2 CanvasScale, Sprite ShowImage = null, float size = 1f, float pivotMultiplier = 1f, GameObject Opener = null, bool Reverse_X_direction = false, List<TooltipSpecialInstructions> SpecialInstructions = null, bool ShowComparisonTooltip = false)
	{
		List<string> description2 = description.GetDescription();
		// A null, empty or blank first description returns before anything changes, so the panel
		// keeps its previous content, position and alpha.
		if (description2 == null || description2.Count == 0 || description2[0] == "")
		{
			return;
		}
		bool flag = SpecialInstructions != null;
		if (ShowImage != null)
		{
			TooltipImage.sprite = ShowImage;
			TooltipImage.gameObject.SetActive(true);
		}
		else
		{
			TooltipImage.gameObject.SetActive(false);
		}
		base.transform.localScale = new Vector3(size, size, 1f);
		// Set when the tooltip has something to point at (a second text field, a link or icon
		// links); at the end it decides whether the window catches raycasts.
		bool flag2 = false;
		// Fields are filled in order and any field beyond the description's length is cleared, so
		// stale text from an earlier tooltip is not left behind.
		for (int i = 0; i < TextFields.Count; i++)
		{
			if (i < description2.Count)
			{
				TextFields[i].SetText(description2[i], true);
				if (i == 1)
				{
					flag2 = true;
				}
			}
			else
			{
				TextFields[i].SetText("", true);
			}
		}
		TextLink2.ShowSkillStats = description.GetRelatedSkill();
		ITooltippable itooltippable = description.LinkToAnotherTooltip();
		if (itooltippable != null)
		{
			TextLink.text.SetText("<color=#77FFDC>" + itooltippable.GetName() + "</color>", true);
			TextLink.LinkToTooltip = itooltippable;
			TextLink.gameObject.SetActive(true);
			flag2 = true;
		}
		else
		{
			TextLink.gameObject.SetActive(false);
		}
		List<TooltipMiniIconType> iconLinksToShow = description.GetIconLinksToShow();
		if (iconLinksToShow != null && iconLinksToShow.Count > 0)
		{
			flag2 = true;
			for (int j = 0; j < IconLinksInThisTooltip.Count; j++)
			{
				if (j < iconLinksToShow.Count)
				{
					TooltipMiniIconType tooltipMiniIconType = iconLinksToShow[j];
					if (tooltipMiniIconType == TooltipMiniIconType.HasSpreadingAtDuration)
					{
						// Icon kinds with a number take it from GetSpecialIntValue by a fixed
						// index: spreading uses 0, moving uses 1 and spawn-tile uses 2.
						IconLinksInThisTooltip[j].value = description.GetSpecialIntValue(0);
					}
					else if (tooltipMiniIconType == TooltipMiniIconType.HasMovingAtDuration)
					{
						IconLinksInThisTooltip[j].value = description.GetSpecialIntValue(1);
					}
					else if (tooltipMiniIconType == TooltipMiniIconType.SpawnTileWhenDurationEnds)
					{
						IconLinksInThisTooltip[j].value = description.GetSpecialIntValue(2);
					}
					IconLinksInThisTooltip[j].icontype = tooltipMiniIconType;
					// The sprite is picked by the enum's integer value, so SkillDescSmallIcons
					// must follow the enum's order.
					IconLinksInThisTooltip[j].Icon.sprite = GlobalMiscSprites.instance.SkillDescSmallIcons[(int)tooltipMiniIconType];
					IconLinksInThisTooltip[j].gameObject.SetActive(true);
				}
				else
				{
					IconLinksInThisTooltip[j].gameObject.SetActive(false);
				}
			}
			IconLinkParent.SetActive(true);
		}
		else
		{
			IconLinkParent.SetActive(false);
		}
		Vector2 vector = new Vector2(0.02f, 0.05f);
		RectTransform rectTransform = null;
		if (Opener != null)
		{
			rectTransform = Opener.GetComponent<RectTransform>();
		}
		if (rectTransform != null)
		{
			// With an opener rect, the margin is dropped because the offset is computed from the
			// opener's size instead.
			vector = new Vector2(0f, 0f);
		}
		Vector2 vector2;
		// A pivot at the resting location means no tooltip is placed yet, so the pivot comes from
		// the screen half. A point in the right half gets x = 1.02, so the panel extends leftward;
		// a point in the top half gets y = 1.05, so it hangs below.
		if (TooltipManager.instance.PivotOfCurrentTooltip == TooltipManager.instance.TooltipRestingLocation)
		{
			vector2 = new Vector2((position.x > Screen.width / 2f) ? (1f + vector.x) : (0f - vector.x), (position.y > Screen.height / 2f) ? (1f + vector.y) : (0f - vector.y));
			if (Reverse_X_direction)
			{
				vector2 = new Vector2((position.x < Screen.width / 2f) ? (1f + vector.x) : (0f - vector.x), (position.y > Screen.height / 2f) ? (1f + vector.y) : (0f - vector.y));
			}
		}
		else
		{
			// Otherwise the previous pivot is reused and flipped only near an edge. A point in the
			// left 22.5% of the screen with pivot x above 0 gets x = -0.025, so the panel opens
			// rightward.
			vector2 = TooltipManager.instance.PivotOfCurrentTooltip;
			if (vector2.x > 0f && position.x < (float)Screen.width * 0.225f)
			{
				vector2.x = -0.025f;
			}
			else if (vector2.x < 1f && position.x > (float)Screen.width * 0.775f)
			{
				vector2.x = 1.025f;
			}
			if (vector2.y > 0f && position.y < (float)Screen.height * 0.225f)
			{
				vector2.y = -0.05f;
			}
			else if (vector2.y < 1f && position.y > (float)Screen.height * 0.775f)
			{
				vector2.y = 1.05f;
			}
		}
		// Only the first dock instruction found applies, checked left, right, top, then bottom;
		// DockLeft together with DockTop docks left only.
		if (flag)
		{
			if (SpecialInstructions.Contains(TooltipSpecialInstructions.DockLeft))
			{
				vector2.x = 1f + vector.x;
			}
			else if (SpecialInstructions.Contains(TooltipSpecialInstructions.DockRight))
			{
				vector2.x = 0f - vector.x;
			}
			else if (SpecialInstructions.Contains(TooltipSpecialInstructions.DockTop))
			{
				vector2.y = 0f - vector.y;
			}
			else if (SpecialInstructions.Contains(TooltipSpecialInstructions.DockBottom))
			{
				vector2.y = 1f + vector.y;
			}
		}
		// Stored so the next tooltip opened keeps the same side unless it is near an edge.
		TooltipManager.instance.PivotOfCurrentTooltip = vector2;
		(base.transform as RectTransform).pivot = vector2 * pivotMultiplier;
		float num = 0f;
		float num2 = 0f;
		// Offsets are half the opener's size times its own and its parent's scale. For a 100-wide
		// opener at scale 1, num starts at -50.
		if (rectTransform != null)
		{
			Vector3 localScale = rectTransform.parent.localScale;
			bool flag3 = false;
			bool flag4 = false;
			if (flag && SpecialInstructions.Contains(TooltipSpecialInstructions.DockLeft))
			{
				num = -rectTransform.rect.width * rectTransform.localScale.x * localScale.x * 0.5f;
				// flag3 is toggled, not set, so a second toggle at the y step cancels it.
				flag3 = !flag3;
			}
			else if (flag && SpecialInstructions.Contains(TooltipSpecialInstructions.DockRight))
			{
				num = rectTransform.rect.width * rectTransform.localScale.x * localScale.x * 0.5f;
				flag3 = !flag3;
			}
			else
			{
				num = -rectTransform.rect.width * rectTransform.localScale.x * localScale.x * 0.5f;
				// The default x offset points left and is reversed when the pivot puts the panel
				// on the left of the point.
				if (vector2.x >= 0.9f)
				{
					flag4 = !flag4;
				}
			}
			if (flag && SpecialInstructions.Contains(TooltipSpecialInstructions.DockTop))
			{
				num2 = rectTransform.rect.height * rectTransform.localScale.y * localScale.x * 0.5f;
			}
			else if (flag && SpecialInstructions.Contains(TooltipSpecialInstructions.DockBottom))
			{
				num2 = -rectTransform.rect.height * rectTransform.localScale.y * localScale.x * 0.5f;
			}
			else
			{
				num2 = rectTransform.rect.height * rectTransform.localScale.y * localScale.y * 0.5f;
				if (vector2.y >= 0.9f)
				{
					flag3 = !flag3;
				}
			}
			if (flag4)
			{
				num = -num;
			}
			if (flag3)
			{
				num2 = -num2;
			}
		}
		List<ITooltippable> childTooltips = description.GetChildTooltips();
		if (this.ComparisonTooltip)
		{
			if (ShowComparisonTooltip)
			{
				// Below a pivot x of 0.9 the child container is anchored to the tooltip's right
				// edge and grows rightward; otherwise it is anchored to the left edge, and the
				// comparison panel moves by -ComparisonTooltipOffset.
				bool num3 = vector2.x < 0.9f;
				Vector2 pivot = new Vector2((float)(num3 ? 0 : 1), 1f);
				Vector2 anchorMin = new Vector2((float)(num3 ? 1 : 0), 1f);
				Vector2 anchorMax = new Vector2((float)(num3 ? 1 : 0), 1f);
				ChildTooltipContainer.pivot = pivot;
				ChildTooltipContainer.anchorMin = anchorMin;
				ChildTooltipContainer.anchorMax = anchorMax;
				ChildTooltipContainer.anchoredPosition = Vector2.zero;
				if (num3)
				{
					ComparisonTooltipRect.localPosition = new Vector2(0f, 0f);
				}
				else
				{
					ComparisonTooltipRect.localPosition = new Vector2(-ComparisonTooltipOffset, 0f);
				}
				this.ComparisonTooltip.ThisIsActive = true;
				ComparisonTooltipAlpha.alpha = 1f;
				LayoutRebuilder.ForceRebuildLayoutImmediate(ChildTooltipContainer);
			}
			else
			{
				ComparisonTooltipAlpha.alpha = 0f;
			}
		}
		if (childTooltips != null && childTooltips.Count > 0)
		{
			// Extra child tooltips beyond the available slots are only logged and then skipped by
			// the loop bound.
			if (childTooltips.Count > this.ChildTooltips.Count)
			{
				Debug.LogWarning("!!! Not enough child tooltips for: " + ((description != null) ? description.ToString() : null));
			}
			bool num4 = vector2.x < 0.9f;
			Vector2 pivot2 = new Vector2((float)(num4 ? 0 : 1), 1f);
			Vector2 anchorMin2 = new Vector2((float)(num4 ? 1 : 0), 1f);
			Vector2 anchorMax2 = new Vector2((float)(num4 ? 1 : 0), 1f);
			ChildTooltipContainer.pivot = pivot2;
			ChildTooltipContainer.anchorMin = anchorMin2;
			ChildTooltipContainer.anchorMax = anchorMax2;
			ChildTooltipContainer.anchoredPosition = Vector2.zero;
			for (int k = 0; k < childTooltips.Count && k < this.ChildTooltips.Count; k++)
			{
				List<string> description3 = childTooltips[k].GetDescription();
				if (description3 != null)
				{
					ChildTooltips[k].gameObject.SetActive(true);
					// Only the first string of each child description is shown.
					ChildTooltipTexts[k].SetText(description3[0], true);
				}
				else
				{
					ChildTooltips[k].gameObject.SetActive(false);
				}
			}
			for (int l = childTooltips.Count; l < this.ChildTooltips.Count; l++)
			{
				ChildTooltips[l].gameObject.SetActive(false);
			}
			LayoutRebuilder.ForceRebuildLayoutImmediate(ChildTooltipContainer);
		}
		else
		{
			for (int m = 0; m < this.ChildTooltips.Count; m++)
			{
				ChildTooltips[m].gameObject.SetActive(false);
			}
		}
		// Offsets are scaled by the canvas scale before being added to the position.
		num *= CanvasScale.x;
		num2 *= CanvasScale.y;
		position.x += num;
		position.y += num2;
		base.transform.position = position;
		// When there is nothing to interact with and the global option is on, the window stops
		// catching raycasts, so the pointer passes through it.
		if (!flag2 && GlobalVariables.UnstickyTooltipsIfNoLinks)
		{
			TooltipMainWindow.raycastTarget = false;
		}
		else
		{
			TooltipMainWindow.raycastTarget = true;
		}
		// Rebuilds the layout now, so the panel's size matches the new text in this same frame.
		LayoutRebuilder.ForceRebuildLayoutImmediate(TooltipRect);
		// Stops a running fade so two coroutines never write alpha at once.
		if (ActiveFade != null)
		{
			StopCoroutine(ActiveFade);
		}
		// A speed of zero or less shows the panel at once.
		if (GlobalVariables.TooltipFadeInSpeed > 0f)
		{
			ActiveFade = StartCoroutine(FadeInTooltip());
			return;
		}
		TooltipAlpha.alpha = 1f;
	}

	public void HideThisTooltip()
	{
		// Clears the comparison panel's active state before fading, whichever fade path is taken.
		if (this.ComparisonTooltip)
		{
			this.ComparisonTooltip.ThisIsActive = false;
		}
		if (ActiveFade != null)
		{
			StopCoroutine(ActiveFade);
		}
		if (GlobalVariables.TooltipFadeOutSpeed > 0f)
		{
			ActiveFade = StartCoroutine(FadeOutTooltip());
			return;
		}
		TooltipAlpha.alpha = 0f;
		ActiveFade = null;
	}

	public IEnumerator FadeInTooltip()
	{
		float startAlpha = TooltipAlpha.alpha;
		// The fade starts from the current alpha, so it continues from where an interrupted
		// fade-out left off. With a speed of 4, a fade from 0 takes about 0.25 seconds.
		for (float t = startAlpha; t < 1f; t += Time.deltaTime * GlobalVariables.TooltipFadeInSpeed)
		{
			TooltipAlpha.alpha = t;
			yield return null;
		}
		TooltipAlpha.alpha = 1f;
		ActiveFade = null;
		yield break;
	}

	public IEnumerator FadeOutTooltip()
	{
		float startAlpha = TooltipAlpha.alpha;
		for (float t = startAlpha; t > 0f; t -= Time.deltaTime * GlobalVariables.TooltipFadeOutSpeed)
		{
			TooltipAlpha.alpha = t;
			yield return null;
		}
		TooltipAlpha.alpha = 0f;
		ActiveFade = null;
		// Spacing is restored only after a completed fade-out, ready for the next content.
		LayoutGroup.spacing = DefaultSpacing;
		LayoutGroup2.spacing = DefaultSpacing2;
		yield break;
	}

	public bool IsMouseOverThis()
	{
		return this.MouseIsOverThis;
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		this.MouseIsOverThis = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		this.MouseIsOverThis = false;
		// Leaving the panel asks the manager to close tooltips that no longer have focus.
		TooltipManager.instance.CloseUnfocusedTooltips();
	}

	/// <summary>
	/// Index 0 receives the first description line; index 1 also acts as a tooltip opener.
	/// </summary>
	public List<TextMeshProUGUI> TextFields = new List<TextMeshProUGUI>();

	/// <summary>
	/// Filled in Start with the link, the second text field and every icon link.
	/// </summary>
	public List<ITooltipOpener> TooltipOpenersInThisTooltip = new List<ITooltipOpener>();

	public List<TooltipIconLink> IconLinksInThisTooltip = new List<TooltipIconLink>();

	public List<RectTransform> ChildTooltips = new List<RectTransform>();

	public List<TextMeshProUGUI> ChildTooltipTexts = new List<TextMeshProUGUI>();

	public Image TooltipImage;

	public Image TooltipMainWindow;

	public RectTransform TooltipRect;

	public TooltipTextLink TextLink;

	public TooltipTextLink TextLink2;

	private CanvasGroup TooltipAlpha;

	private HorizontalLayoutGroup LayoutGroup;

	public VerticalLayoutGroup LayoutGroup2;

	private float DefaultSpacing;

	private float DefaultSpacing2;

	/// <summary>
	/// Handle of the running fade coroutine, or null when no fade is running.
	/// </summary>
	private Coroutine ActiveFade;

	/// <summary>
	/// Set by pointer enter and cleared by pointer exit; read through IsMouseOverThis.
	/// </summary>
	public bool MouseIsOverThis;

	public GameObject IconLinkParent;

	public RectTransform ChildTooltipContainer;

	public ComparisonTooltip ComparisonTooltip;

	public bool ComparisonTooltipIsActive;

	public RectTransform ComparisonTooltipRect;

	/// <summary>
	/// Set in Start only when a comparison tooltip is assigned.
	/// </summary>
	private float ComparisonTooltipOffset;

	private CanvasGroup ComparisonTooltipAlpha;
}
