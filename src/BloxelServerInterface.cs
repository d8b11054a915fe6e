using UnityEngine;
using TMPro;

/// <summary>
/// The badge that shows which utility server the app talks to (S3Interface.Start sets it).
/// </summary>
public class BloxelServerInterface : MonoBehaviour
{
	public static BloxelServerInterface instance;

	public GameObject env;
	public TextMeshProUGUI envText;

	void Awake()
	{
		instance = this;
	}
}
