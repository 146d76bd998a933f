/*
 * Keeps one item-drop object for each of eight player slots, built from the scene type, and passes
 * reset and per-frame update calls on to each slot that holds one. Call init first: before it, or
 * after init got null indices, resetAll and update do nothing and getPlayerItemDrop returns null.
 */
using UnityEngine;
using BomberseBattle.Game.Battle;

public class PlayerItemDropController
{
	public enum SCENE_TYPE {
		BATTLE,
		GRAND_PRIX,
	}
	// =================================

	private AbstractPlayerItemDrop[] _playerItemDrops;

	// =================================

	public PlayerItemDropController()
	{
		
	}

	public void init(Map map, BlockController block, ItemController item, int[] playerIndices, SCENE_TYPE sceneType)
	{
		if (playerIndices == null) {
			return;
		}
		// The array always has eight slots, and resetAll and update skip any slot left null.
		_playerItemDrops = new AbstractPlayerItemDrop[8];
		int firstIndex = 0;
		for (int playerIndex = 0; playerIndex < _playerItemDrops.Length; playerIndex++) {
			if (!ArrayExtension.isValidIndex(playerIndices, firstIndex) && playerIndices[playerIndex] != firstIndex) {
				continue;
			}
			// Each slot gets its own new instance, so players never share drop state.
			AbstractPlayerItemDrop playerItemDrop = createPlayerItemDrop(sceneType);
			// A scene type with no matching class gives null, and that slot stays empty.
			if (playerItemDrop == null) {
				continue;
			}
			playerItemDrop.init(map, block, item);
			_playerItemDrops[playerIndex] = playerItemDrop;
		}
	}

	public void resetAll()
	{
		if (_playerItemDrops == null) {
			return;
		}
		for (int i = 0; i < _playerItemDrops.Length; i++) {
			AbstractPlayerItemDrop playerItemDrop = _playerItemDrops[i];
			if (playerItemDrop == null) {
				continue;
			}
			playerItemDrop.reset();
		}
	}

	public void update()
	{
		if (_playerItemDrops == null) {
			return;
		}
		for (int i = 0; i < _playerItemDrops.Length; i++) {
			AbstractPlayerItemDrop playerItemDrop = _playerItemDrops[i];
			if (playerItemDrop == null) {
				continue;
			}
			playerItemDrop.update();
		}
	}

	public AbstractPlayerItemDrop getPlayerItemDrop(int playerItemDropIndex)
	{
// Returns null before init, for an index outside 0..7, and for an empty slot.
if (_playerItemDrops == null || !ArrayExtension.isValidIndex(_playerItemDrops, playerItemDropIndex)) {
		return null;
	}
		return _playerItemDrops[playerItemDropIndex];
	}

	private AbstractPlayerItemDrop createPlayerItemDrop(SCENE_TYPE sceneType)
	{
		switch (sceneType) {
		case SCENE_TYPE.BATTLE:
			return new PlayerItemDropBattle();
		case SCENE_TYPE.GRAND_PRIX:
			return new PlayerItemDropGP();
		}
		// Reached only for a SCENE_TYPE value other than BATTLE or GRAND_PRIX.
		return null;
	}
}
