/*
 * Unity component that only holds a reference to a legend window object, assignable in the editor.
 */
using UnityEngine;

public class MapLegend : MonoBehaviour
{
    public GameObject LegendWindow;
}
