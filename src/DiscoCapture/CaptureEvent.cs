namespace DiscoCapture
{
	/// <summary>
	/// Raised by ColorClassifier through CaptureController.DispatchEvent: ProcessPass for every frame
	/// copied into the buffer, ProcessComplete once the buffer has been filled.
	/// </summary>
	public enum CaptureEvent
	{
		ProcessPass,
		ProcessComplete
	}
}
