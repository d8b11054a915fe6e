/*
 * Shows a video overlay opened by a UIMenuByeByeBloxels controller. Init reparents the overlay
 * under the nav menu overlay, shows it, and sends both back and dismiss clicks to the controller's
 * handler. It then starts a coroutine that waits one second, spawns a video player in the
 * container and plays the stored URL. OnDisable removes the handlers and needs Init to have set
 * the controller first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIMenuSizzleReal : MonoBehaviour
{
    UIMenuByeByeBloxels _controller ;
	[SerializeField]
	Transform _container;
	
	[SerializeField]
	UIButton backButton;
	[SerializeField]
	UIButton dismissButton;
	
	[SerializeField]
	SizzleRealVideoPlayer _sizzleRealVideoPrefab;
	string _videoURL;

	public void Init(UIMenuByeByeBloxels controller, string url)
	{
        _controller = controller;
        transform.SetParent(UIOverlayNavMenu.instance.transform);
        Show();
		
        backButton.OnClick += _controller.HandleSizzleRealDismised;
        dismissButton.OnClick += _controller.HandleSizzleRealDismised;
        _videoURL = url;
		
		StartCoroutine(StartVideo());
	}


    public void Show()
    {
        transform.localPosition = Vector3.zero;
        transform.localScale = Vector3.one;
    }

    public void Hide()
    {
        transform.localScale = Vector3.zero;
    }

    void OnDisable()
    {
        backButton.OnClick -= _controller.HandleSizzleRealDismised;
        dismissButton.OnClick -= _controller.HandleSizzleRealDismised;
    }
	
	IEnumerator StartVideo()
	{
		// The player is only created after this wait, so nothing plays during the first second.
		yield return new WaitForSeconds(1);
		SizzleRealVideoPlayer sizzleRealVideo = Instantiate(_sizzleRealVideoPrefab) as SizzleRealVideoPlayer;
        sizzleRealVideo.transform.SetParent(_container.transform);
		sizzleRealVideo.transform.localPosition = Vector3.zero;
		sizzleRealVideo.transform.localScale = Vector3.one;
		 
		sizzleRealVideo.videoPlayer.url = _videoURL;
		sizzleRealVideo.videoPlayer.Play();
	}
}
