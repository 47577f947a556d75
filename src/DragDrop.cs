using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

public class DragDrop : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    private Canvas ThisCanvas;
    private RectTransform ThisRect;
    public Image ThisImage;

    /// <summary>
    /// Dragging is refused while this is -1.
    /// </summary>
    public int CurrentObjectType; //-1 means there's nothing to drag

    private Transform Parent;
    public DragDropSlot ParentSlot;
    private int EdgeGlow;
    private int AddColor;

    public bool Initialized = false;

    private void Start()
    {
        if (Initialized == false)
        {
            InitializeThis();
        }
    }

    public void InitializeThis()
    {
        // If any reference is missing, the exception is swallowed and Initialized stays false, so
        // Start tries again.
        try
        {
            //Get Objects needed for dragging
            ThisCanvas = PlayerProgressUI.instance.PlayerProgressCanvas; //The Canvas this thing is on
            ThisRect = GetComponent<RectTransform>();                   //Content's Transform
            Parent = this.transform.parent;  //So it can move between Inventory/PlayerTeam/Equipments/Trash

            //Gives this its own material so its shader values can be adjusted separately
            Material NewMaterial = Instantiate(ThisImage.material);
            ThisImage.material = NewMaterial;

            //Edge Glow is a value between 0 and 1 that determines how much opaque the edge glow is. Essentially works as Color.alpha but for a shader. Used to represents selection
            EdgeGlow = (Shader.PropertyToID("_OuterOutlineFade"));
            AddColor = (Shader.PropertyToID("_AddColorFade"));

            Initialized = true;
        }
        catch { }
    }

    //All Game Objects that IBeginDragHandler are Items/Pets/Characters/Gears
    public void OnBeginDrag(PointerEventData eventData)
    {
        if (CurrentObjectType == -1)
        {
            Debug.LogWarning("TRYING TO DRAG NOTHING");
            return;
        }
        if (ParentSlot.PreventDragging == true) { return; }   //Prevents dragging from locked slots
        TooltipManager.instance.DisableTooltips();      //Ensures Tooltips are disabled at the start of the drag
        TooltipManager.instance.ForceCloseAllTooltips();     //Ensures Tooltips are closed to avoid interferring objects
        // Parent was cached at initialization, so OnEndDrag always returns the object to that
        // original parent.
        this.transform.SetParent(PlayerProgressUI.instance.PlayerProgressMainObject.transform); //Moves it onto the Canvas' main Object so it's above any UI elements inside the Canvas
        // Lets pointer raycasts pass through to the drop target under the cursor.
        ThisImage.raycastTarget = false;
    }

    public void ActivateOnEquipVisualization()
    {
        // Flashes the added colour in over 0.3s and out over 0.45s.
        DOTween.Sequence().Append(ThisImage.material.DOFloat(1, AddColor, 0.3f)).Append(ThisImage.material.DOFloat(0, AddColor, 0.45f)).SetEase(Ease.OutSine);
    }

    //Only triggers on IDRagHandler items
    public void OnDrag(PointerEventData eventData)
    {
        if (ParentSlot.PreventDragging == true) { return; }   //Prevents dragging from locked slots
        // Divides by scaleFactor so the object keeps up with the cursor on scaled canvases.
        ThisRect.anchoredPosition += eventData.delta / ThisCanvas.scaleFactor; //Takes the movement vector of the Cursor, then adjust it to the Canvas' ScaleFactor
    }

    //When finishing draggin this particular object
    public void OnEndDrag(PointerEventData eventData)
    {
        // If the slot becomes locked mid-drag, the object stays reparented and tooltips stay
        // disabled.
        if (ParentSlot.PreventDragging == true) { return; }   //Prevents dragging from locked slots
        TooltipManager.instance.EnableTooltips(); //Re-enable tooltips after the Drag is done.
        ThisImage.raycastTarget = true;
        transform.SetParent(Parent);
        // Places the object first among its siblings, so it renders behind them.
        transform.SetAsFirstSibling();
        transform.localPosition = Vector2.zero; //Redundant safety measure
        PlayerProgressUI.instance.UpdateProgressVisuals();  //Improved safety measure in case it wasn't updated from detection of Swaps/Equips somewhere else
    }

    public void ToggleGlow(float value)
    {
        ThisImage.material.SetFloat(EdgeGlow, value);
    }
}
