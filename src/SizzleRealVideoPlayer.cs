using UnityEngine;
using UnityEngine.Video;

/// <summary>
/// The player of the sizzle reel video.
/// </summary>
public class SizzleRealVideoPlayer : MonoBehaviour
{
	public VideoPlayer videoPlayer;
}
