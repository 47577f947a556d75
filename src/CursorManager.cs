/*
 * Keeps one scene instance that switches the hardware cursor between the system default and two
 * selector textures. Both selector textures use their centre as the hotspot. The three one-line
 * methods let callers switch state without passing a CursorType.
 */
using UnityEngine;

public class CursorManager : MonoBehaviour
{
    public static CursorManager instance;

    public Texture2D SelectorMouseCursor;
    public Texture2D SelectorMouseCursorOverTarget;

    private void Awake()
    {
        // A later copy destroys its whole GameObject, so the first instance stays in the static
        // field.
        if (instance != null)
        {
            Destroy(this.gameObject);
            return;
        }

        instance = this;
    }

    public void ChangeCursor(CursorType cursor)
    {
        if (cursor == CursorType.Default) { Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto); }
        else if (cursor == CursorType.Select) 
        {
            // The hotspot is half the width and height, so a 32×32 texture clicks at (16, 16).
            Cursor.SetCursor(SelectorMouseCursor, new Vector2(SelectorMouseCursor.width / 2f, SelectorMouseCursor.height / 2f), CursorMode.Auto); 
        }
        else if(cursor == CursorType.SelectOverTarget)
        {
            Cursor.SetCursor(SelectorMouseCursorOverTarget, new Vector2(SelectorMouseCursorOverTarget.width / 2f, SelectorMouseCursorOverTarget.height / 2f), CursorMode.Auto);
        }
    }

    public void MouseIsOverValidTarget(){ ChangeCursor(CursorType.SelectOverTarget); }
    public void MouseIsNotOverValidTarget() { ChangeCursor(CursorType.Select); }
    public void CancelSelector() { ChangeCursor(CursorType.Default); }
}
