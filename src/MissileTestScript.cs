/*
 * Orbits the object clockwise in a circle of radius distance around where it sat when enabled,
 * advancing speed radians each second.
 */
using UnityEngine;

public class MissileTestScript : MonoBehaviour
{
	public bool On;
	public float speed = 10.0f;
	public float distance = 100.0f;

	public Vector2 Center;

	private float _angle;

	void OnEnable () 
	{
		Center = transform.position;
	} 
	 
	void Update () 
	{
		_angle += speed * Time.deltaTime;
		var offset = new Vector2(Mathf.Sin(_angle), Mathf.Cos(_angle)) * distance;

		transform.position = Center + offset;
	}
}
