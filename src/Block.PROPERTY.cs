public partial class Block {

	/// <summary>
	/// The bits of a resource's blockProperty that BlockController reads, at BLOCK_PROPERTY's
	/// positions (the same Bit32 that init hands to setBlockProperty). IS_COUNT_ALIVE is a bit
	/// of its own past BLOCK_PROPERTY: a block that is only counted (classic rule), not placed.
	/// </summary>
	public enum PROPERTY {
		IS_ACTIVE_OBJECT	= BLOCK_PROPERTY.OBJ_RIDABLE,							// オブジェが乗れるブロック
		USE_BATCHING		= BLOCK_PROPERTY.ENABLE_BATCHING_RENDERING,				// バッチング描画
		IS_ATTACH_TYPE		= BLOCK_PROPERTY.ENABLE_ATTATCH_OBJ_BATCHING_RENDERING,	// アタッチのバッチング描画
		IS_COUNT_ALIVE		= BLOCK_PROPERTY.CANCELABLE_MOVE_SKILL + 1,				// 数えるだけのブロック
	}
}
