using UnityEngine;
using UnityEngine.UI;

//============================================================
public class GamertagButton : MonoBehaviour
{
	//============================================================
	public ConfirmGamertagDiralog.GamertagStatus gamertagStstus;
}
