using UnityEngine;

public partial class InputTest
{
	//---------------------------------------------------------
	/// <summary>
	/// 入力情報パネル: each of the 8 controllers' connection, style, stick and this frame's events.
	/// </summary>
	private void OnGUI()
	{
		for(int i = 0; i < 8; i++)
		{
			dispInput(i);
		}
	}
}
