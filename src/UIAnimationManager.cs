/// <summary>
/// Shared tween durations, in seconds, for the UI animations.
/// </summary>
public static class UIAnimationManager
{
	public static float speedFast = 0.2f;
	public static float speedMedium = 0.4f;
}
