namespace DiscoCapture
{
	/// <summary>
	/// Camera resolutions that DiscoUtils.Resolution turns into a width and height.
	/// </summary>
	public enum ResolutionPreset
	{
		FullHD,
		HD,
		Medium,
		Highest,
		Lowest
	}
}
