using UnityEngine;

/// <summary>
/// A rectangle on the UI; TestRect only declares a field of this type.
/// </summary>
public class UIRectangle : MonoBehaviour
{
}
