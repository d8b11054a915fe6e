/// <summary>
/// Facts about the device the app runs on; isPoopDevice flags a low-end device, which gets plain
/// dims instead of camera blurs.
/// </summary>
public static class DeviceManager
{
	public static bool isPoopDevice;
}
