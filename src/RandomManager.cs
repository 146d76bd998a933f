using UnityEngine;

/// <summary>
/// 乱数管理.
/// Game-logic random numbers from a seeded xorshift128, so every peer given the same seed draws
/// the same sequence (network battles share the host's seed).
/// </summary>
public class RandomManager : SingletonBase<RandomManager>
{
	//---------------------------------------------------------
	// フィールド変数
	//---------------------------------------------------------
	private int _seed = 0;
	private uint _x;
	private uint _y;
	private uint _z;
	private uint _w;

	//---------------------------------------------------------
	// 関数
	//---------------------------------------------------------
	/// <summary>
	/// Starts on seed 0 until init picks one.
	/// </summary>
	public RandomManager()
	{
		setSeed(0);
	}

	/// <summary>
	/// 初期化. The seed is drawn from the engine's random state.
	/// </summary>
	public void init()
	{
		init(Random.Range(int.MinValue, int.MaxValue));
	}

	/// <summary>
	/// 初期化. Starts the sequence of the given seed.
	/// </summary>
	public void init(int seed)
	{
		_seed = seed;
		setSeed(seed);
	}

	/// <summary>
	/// 再初期化. Restarts the sequence of the last seed.
	/// </summary>
	public void reinit()
	{
		setSeed(_seed);
	}

	/// <summary>
	/// An int in [min, max); min when the range is empty.
	/// </summary>
	public int range(int min, int max)
	{
		if (max <= min) {
			return min;
		}
		long width = (long)max - min;
		return (int)(min + (long)(next() % (ulong)width));
	}

	/// <summary>
	/// A float in [min, max].
	/// </summary>
	public float range(float min, float max)
	{
		float t = (next() & 0x7FFFFF) / (float)0x7FFFFF;
		return min + (max - min) * t;
	}

	/// <summary>
	/// One of the count elements of ary from start, picked at random; default when there is none.
	/// </summary>
	public T randArray<T>(T[] ary, int start, int count)
	{
		if (ary == null || count <= 0) {
			return default(T);
		}
		int index = range(start, start + count);
		if (index < 0 || index >= ary.Length) {
			return default(T);
		}
		return ary[index];
	}

	//---------------------------------------------------------
	/// <summary>
	/// Fills the xorshift state from the seed (never all zero).
	/// </summary>
	private void setSeed(int seed)
	{
		_x = (uint)seed;
		_y = _x * 1812433253u + 1u;
		_z = _y * 1812433253u + 1u;
		_w = _z * 1812433253u + 1u;
		if ((_x | _y | _z | _w) == 0u) {
			_w = 1u;
		}
	}

	private uint next()
	{
		uint t = _x ^ (_x << 11);
		_x = _y;
		_y = _z;
		_z = _w;
		_w = _w ^ (_w >> 19) ^ t ^ (t >> 8);
		return _w;
	}
}
