public partial class BattleInput
{
	/// <summary>
	/// The pad events of a player's InputData.ev: ID holds each one's bit, the InputAdapter event
	/// that createInputData ups for it.
	/// </summary>
	public static class EV
	{
		public static class ID
		{
			/// <summary>置く (or lift the bomb underfoot).</summary>
			public const int ENTER			= (int)InputAdapter.EVENT.BTL_PUT_BOMB;
			/// <summary>遠投</summary>
			public const int CONFIRM		= (int)InputAdapter.EVENT.BTL_THROW_BOMB;
			/// <summary>パンチ</summary>
			public const int OPTION			= (int)InputAdapter.EVENT.BTL_PUNCH_BOMB;
			/// <summary>止める</summary>
			public const int FIRE			= (int)InputAdapter.EVENT.BTL_STOP_BOMB;
			/// <summary>スキル開始 (pressed)</summary>
			public const int JUMP_PRESS		= (int)InputAdapter.EVENT.BTL_SKILL_BEGIN;
			/// <summary>スキル終了 (released)</summary>
			public const int JUMP			= (int)InputAdapter.EVENT.BTL_SKILL_END;
			/// <summary>カートからボムを投げる</summary>
			public const int CART_THROW_BOMB	= (int)InputAdapter.EVENT.BTL_THROW_BOMB_BY_REVENGE_CART;
		}
	}
}
