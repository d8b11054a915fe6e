// Stand-in for the UI extensions' UILineRenderer: a UI graphic holding the points of its line and
// its colour (nothing is drawn).
using UnityEngine;
using UnityEngine.UI;

public class UILineRenderer : Graphic
{
	public Vector2[] Points { get; set; }
}
