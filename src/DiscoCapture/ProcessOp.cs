namespace DiscoCapture
{
	/// <summary>
	/// Processing steps a debug window can show; the dropdown lists these names in this order.
	/// </summary>
	public enum ProcessOp
	{
		GridVerify_LineMat
	}
}
