/*
 * Stores a block shape as a jagged three-level boolean grid serialized through the inspector,
 * indexed by x, then y, then z; createBoxShape builds such a grid with every cell set to true.
 */
using System;

using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// 形状を指定するだけのコンポーネント
/// </summary>
public class BlockShapeData : ScriptableObject
{
    // インスペクタで表示したい内容を格納する型は、MonoBehaviourやScriptableObjectを継承したクラスでは
    // 配列とListしか使うことができない。
    // 独自クラスのフィールドを２次元配列状に保たせたい場合は、それぞれ一段目は配列で作り、複数の要素が
    // ネストした構造になるので独自クラスの中でListを使い要素数の自由を保つ。

    [Serializable]
    public class BoolArray1D : InspectorSerializeUtility.AbstractArray<bool> {}
    [Serializable]
    public class BoolArray2D : InspectorSerializeUtility.AbstractArray<BoolArray1D> {}

    [SerializeField]
    private BoolArray2D[] _shapeDatas;
    public BoolArray2D[] shapeDatas{get{return _shapeDatas;} set{_shapeDatas = value;}}

	/// <summary>
	/// xを第1要素、yを第2要素、zを第3要素とした箱状の形状を作成する
	/// </summary>
	public static BoolArray2D[] createBoxShape(IntVector3 size)
	{
		// Example: size (2,3,4) gives 2 x-slices, each resized to 3 rows of 4 cells, so 24 true
		// cells in all; each inner loop reads the length after resize, so it follows whatever size
		// resize produced.
		BoolArray2D[] shapeDatas = new BoolArray2D[size.x];
		
		for (int x = 0; x < shapeDatas.Length; x++)
		{
			shapeDatas[x] = new BoolArray2D();
			shapeDatas[x].resize(size.y);
			
			for (int y = 0; y < shapeDatas[x].length; y++)
			{
				shapeDatas[x][y] = new BoolArray1D();
				shapeDatas[x][y].resize(size.z);
				
				for (int z = 0; z < shapeDatas[x][y].length; z++)
				{
					shapeDatas[x][y][z] = true;
				}
			}
		}
		
		return shapeDatas;
	}
}

//EOF
