/*
 * Holds a two-dimensional rectangle as its minimum and maximum corners.
 */
using UnityEngine;

public class Boundary
{
	public Vector2 min = Vector2.zero;
	public Vector2 max = Vector2.zero;
}
