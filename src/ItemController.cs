/*
 * Manages a fixed pool of item slots and per-type pools of pre-instantiated models for a battle
 * map. Setup runs initItemBuffer, then repeated time-sliced create calls until isCreated, then
 * init with the info table, which also fixes the total appearance weight that putRandom rolls
 * against. Placing an item claims a free slot round-robin and borrows a pooled model, or
 * instantiates a one-off model. onRemoveItem later returns pooled models to their slot and
 * destroys one-offs. Pickups are queued as requests and resolved at the start of each update,
 * before the visible items are ticked.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemController : BattleCameraController.ITargets
{
	/// <summary>
	/// Describes one item type in the info table; appearanceRatioWeight is its share of random
	/// placement in putRandom.
	/// </summary>
	public struct ItemInfo
	{
		/// <summary>
		/// Fallback with INVALID type, no prefab and zero weight, used as the starting value before
		/// a table lookup fills it in.
		/// </summary>
		public static readonly ItemInfo INVALID_INFO = new ItemInfo {
			type = ItemTypedef.TYPE.INVALID,
			isPositive = false,
			prefab = null,
			appearanceRatioWeight = 0
		};

		public ItemTypedef.TYPE type;

		public bool isPositive;

		public GameObject prefab;

		public uint appearanceRatioWeight;

		public ItemInfo(ItemTypedef.TYPE type, bool isPositive, GameObject prefab, uint appearanceRatioWeight)
		{
			this.type = type;
			this.isPositive = isPositive;
			this.prefab = prefab;
			this.appearanceRatioWeight = appearanceRatioWeight;
		}
	}

	/// <summary>
	/// Lookup table keyed by the item type cast to int.
	/// </summary>
	public class ItemInfoTable : Dictionary<int, ItemInfo>
	{
		/// <summary>
		/// Dictionary.Add throws if the key already exists, so each type can be added only once.
		/// </summary>
		public void add(ItemTypedef.TYPE type, ItemInfo info)
		{
			Add((int)type, info);
		}

		public bool tryGetInfo(ItemTypedef.TYPE type, out ItemInfo info)
		{
			return TryGetValue((int)type, out info);
		}
	}

	/// <summary>
	/// Queues pickup requests raised during a frame and resolves them together in execute, so that
	/// when several players reach the same item in one frame only one of them gets it. Fixed arrays
	/// sized by init hold the reusable request objects, the packed list of pending requests and a
	/// scratch list for one item's group.
	/// </summary>
	private class AddItemToPlayerRequestExecuter
	{
		private ItemController _item;

		private PlayerController _player;

		/// <summary>
		/// Owned request objects, created once in init and reused; slot i here fills slot i of
		/// _requestedRequests.
		/// </summary>
		private AddItemToPlayerRequest[] _requests;

		/// <summary>
		/// Pending requests packed from index 0 up to _currentIndex; entries past that are null.
		/// </summary>
		private AddItemToPlayerRequest[] _requestedRequests;

		/// <summary>
		/// Scratch buffer holding the requests that target the same item while execute resolves
		/// them.
		/// </summary>
		private AddItemToPlayerRequest[] _tmpRequests;

		/// <summary>
		/// Number of pending requests, which is also the next free slot.
		/// </summary>
		private int _currentIndex;

		public AddItemToPlayerRequestExecuter()
		{
		}

		public void init(int requestMax)
		{
			_requests = new AddItemToPlayerRequest[requestMax];
			_requestedRequests = new AddItemToPlayerRequest[requestMax];
			_tmpRequests = new AddItemToPlayerRequest[requestMax];
			// Set to the full length before resetInternal so that its clearing loops cover every
			// slot; resetInternal then sets it back to 0.
			_currentIndex = requestMax;
			for (int i = 0; i < _requests.Length; i++)
			{
				_requests[i] = new AddItemToPlayerRequest();
			}
			resetInternal();
		}

		public void setControllers(ItemController item, PlayerController player)
		{
			_item = item;
			_player = player;
		}

		/// <summary>
		/// Drops all pending requests; before init the arrays are null and nothing happens.
		/// </summary>
		public void reset()
		{
			if (_requests != null)
			{
				_currentIndex = _requests.Length;
				resetInternal();
			}
		}

		/// <summary>
		/// Ignores the request once every slot is used, because _currentIndex is then no longer a
		/// valid index. It also ignores a second request for the same item and player pair. The
		/// duplicate scan stops at the first null or disabled entry because pending entries are
		/// packed from index 0.
		/// </summary>
		public void add(AddItemToPlayerRequestParam param)
		{
			if (_requests != null && _requestedRequests != null && _requests.isValidIndex(_currentIndex) && _requestedRequests.isValidIndex(_currentIndex))
			{
				for (int i = 0; i < _requestedRequests.Length; i++)
				{
					AddItemToPlayerRequest addItemToPlayerRequest = _requestedRequests[i];
					if (addItemToPlayerRequest == null || !addItemToPlayerRequest.enable)
					{
						break;
					}
					if (addItemToPlayerRequest.isEqual(param))
					{
						return;
					}
				}
				AddItemToPlayerRequest addItemToPlayerRequest2 = _requests[_currentIndex];
				if (addItemToPlayerRequest2 != null)
				{
					addItemToPlayerRequest2.setParam(param);
					_requestedRequests[_currentIndex] = addItemToPlayerRequest2;
					_currentIndex++;
				}
			}
		}

		/// <summary>
		/// Does nothing until both controllers are set. It shuffles the pending requests, then
		/// walks them in that order. Each unhandled request gathers every later request for the
		/// same item, and the group is tried in order until one player accepts the item. If none
		/// accepts, the item bounces away from the last player tried. Example: players 0 and 2 both
		/// ask for item 5; if the shuffle puts player 2 first and player 2 accepts, player 0 gets
		/// nothing.
		/// </summary>
		public void execute()
		{
			if (_requestedRequests != null && _tmpRequests != null && !(_item == null) && !(_player == null))
			{
				RandomManager instance = SingletonBase<RandomManager>.getInstance();
				int requestCount = _currentIndex;
				// Swaps each slot with a randomly chosen one, so the order in which requests
				// arrived does not decide which player is tried first.
				for (int i = 0; i < requestCount; i++)
				{
					int id = instance.range(0, requestCount);
					AddItemToPlayerRequest swapped = _requestedRequests[id];
					_requestedRequests[id] = _requestedRequests[i];
					_requestedRequests[i] = swapped;
				}
				for (int j = 0; j < requestCount; j++)
				{
					AddItemToPlayerRequest request = _requestedRequests[j];
					if (request != null && request.enable)
					{
						// Nulled here, like grouped members below, so the outer loop skips
						// requests that are already handled inside a group.
						_requestedRequests[j] = null;
						int targetValue = request.calcTargetValue();
						if (targetValue != -1)
						{
							int groupCount = 0;
							_tmpRequests[groupCount] = request;
							groupCount++;
							for (int k = j + 1; k < requestCount; k++)
							{
								AddItemToPlayerRequest other = _requestedRequests[k];
								if (other != null && other.enable && other.calcTargetValue() == targetValue)
								{
									_requestedRequests[k] = null;
									_tmpRequests[groupCount] = other;
									groupCount++;
								}
							}
							bool isTaken = false;
							AddItemToPlayerRequest lastTried = null;
							for (int l = 0; l < groupCount; l++)
							{
								AddItemToPlayerRequest member = _tmpRequests[l];
								if (member != null && member.enable)
								{
									lastTried = member;
									if (member.execute(_item, _player))
									{
										isTaken = true;
										break;
									}
								}
							}
							// Reached when every member was refused or the item was gone;
							// lastTried may be null, and startBounceItem then does nothing.
							if (!isTaken)
							{
								startBounceItem(lastTried);
							}
						}
					}
				}
				// Clears the queue so each request is resolved only once.
				resetInternal();
			}
		}

		/// <summary>
		/// Disables every owned request and nulls the first _currentIndex entries of both lists;
		/// taking the minimum with each length keeps the loops in range.
		/// </summary>
		private void resetInternal()
		{
			if (_requests != null && _requestedRequests != null && _tmpRequests != null)
			{
				for (int i = 0; i < _requests.Length; i++)
				{
					AddItemToPlayerRequest addItemToPlayerRequest = _requests[i];
					if (addItemToPlayerRequest != null)
					{
						addItemToPlayerRequest.reset();
					}
				}
				int clearCount = Mathf.Min(_currentIndex, _requestedRequests.Length);
				for (int j = 0; j < clearCount; j++)
				{
					_requestedRequests[j] = null;
				}
				clearCount = Mathf.Min(_currentIndex, _tmpRequests.Length);
				for (int k = 0; k < clearCount; k++)
				{
					_tmpRequests[k] = null;
				}
				_currentIndex = 0;
			}
		}

		/// <summary>
		/// Sends the item bouncing opposite the last tried player's facing and plays the bounce
		/// sound; it does nothing if the request, player or item is missing.
		/// </summary>
		private void startBounceItem(AddItemToPlayerRequest lastTryExecRequest)
		{
			if (lastTryExecRequest != null && !(_item == null) && !(_player == null))
			{
				int targetPlayerIndex = lastTryExecRequest.getTargetPlayerIndex();
				if (targetPlayerIndex != -1)
				{
					Player player = _player.getPlayer(lastTryExecRequest.getTargetPlayerIndex());
					if (player != null)
					{
						Item item = _item.getItem(lastTryExecRequest.getTargetItemIndex());
						if (item != null)
						{
							item.startBounce(-player.fixForward, addToOverlappingPlayerEnable: false);
							SingletonBaseWithGameObject<SoundManager>.getInstance().play("SE_btl_cmn_60");
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// A reusable pickup request; its getters return -1 while disabled, so a reset request never
	/// matches a group or a target.
	/// </summary>
	private class AddItemToPlayerRequest
	{
		public const int INVALID_REQUEST_TARGET_VALUE = -1;

		private bool _enable;

		private AddItemToPlayerRequestParam _param = default(AddItemToPlayerRequestParam);

		public bool enable => _enable;

		public AddItemToPlayerRequest()
		{
		}

		public void reset()
		{
			_enable = false;
		}

		public int getTargetItemIndex()
		{
			if (!_enable)
			{
				return -1;
			}
			return _param.targetItemIndex;
		}

		public int getTargetPlayerIndex()
		{
			if (!_enable)
			{
				return -1;
			}
			return _param.targetPlayerIndex;
		}

		/// <summary>
		/// Matches on both item index and player index; a disabled request never matches.
		/// </summary>
		public bool isEqual(AddItemToPlayerRequestParam param)
		{
			if (!_enable)
			{
				return false;
			}
			if (_param.targetItemIndex == param.targetItemIndex && _param.targetPlayerIndex == param.targetPlayerIndex)
			{
				return true;
			}
			return false;
		}

		public void setParam(AddItemToPlayerRequestParam param)
		{
			_enable = true;
			_param = param;
		}

		/// <summary>
		/// Grouping key used by execute: the target item index, or -1 while disabled.
		/// </summary>
		public int calcTargetValue()
		{
			if (!_enable)
			{
				return -1;
			}
			return _param.targetItemIndex;
		}

		/// <summary>
		/// Succeeds only if the item slot exists, the player exists and is alive, and addItem
		/// accepts the item's type and sign. Only then is the item removed from the field, so a
		/// refused item stays for the next group member or for the bounce.
		/// </summary>
		public bool execute(ItemController item, PlayerController player)
		{
			if (!_enable)
			{
				return false;
			}
			Item item2 = item.getItem(_param.targetItemIndex);
			if (item2 == null)
			{
				return false;
			}
			Player player2 = player.getPlayer(_param.targetPlayerIndex);
			if (player2 == null || player2.isDead)
			{
				return false;
			}
			if (!player2.addItem(item2.type, item2.isPositive, Player.StatusEffectOption.INVALID))
			{
				return false;
			}
			item2.remove();
			return true;
		}
	}

	private struct AddItemToPlayerRequestParam
	{
		public int targetItemIndex;

		public int targetPlayerIndex;
	}

	/// <summary>
	/// Sound id for a bouncing item; startBounceItem passes the same string literally.
	/// </summary>
	private struct SE
	{
		public const string REPAL_ITEM = "SE_btl_cmn_60";
	}

	private const int ITEM_MAX = 100;

	private Map _map;

	/// <summary>
	/// Fixed slot pool, 100 slots once initItemBuffer runs; an item's id is its index here.
	/// </summary>
	private Item[] _items;

	/// <summary>
	/// Per-type model pools indexed by item type as int; a type with a zero create count keeps a
	/// null row. A slot is nulled while its model is lent to an item.
	/// </summary>
	private Item.Model[][] _models;

	private Transform _itemRoot;

	private ItemInfoTable _itemInfos;

	/// <summary>
	/// Sum of all appearance weights, recomputed by setItemInfos; putRandom rolls against it.
	/// </summary>
	private uint _weightSum;

	/// <summary>
	/// Count of visible items, set by setupBattle and kept current by onActivateItem and
	/// onDeactivateItem; update uses it to stop scanning early.
	/// </summary>
	private int _activeItemCount;

	/// <summary>
	/// Round-robin starting slot for findPuttableItemId.
	/// </summary>
	private int _lastUseItemIndex;

	/// <summary>
	/// Round-robin starting model per type for getModel.
	/// </summary>
	private int[] _lastUseItemModelIndices;

	/// <summary>
	/// Progress of create: 0 while item slots are created, then each type index in turn, and 17
	/// once everything is done.
	/// </summary>
	private int _createdItemType;

	/// <summary>
	/// Objects already made in the current phase, so a call cut short by the time limit resumes
	/// where it stopped.
	/// </summary>
	private int _createdItemCount;

	/// <summary>
	/// Number of pooled models per item type index; 0 means no pool, and put then instantiates a
	/// fresh model each time.
	/// </summary>
	private static readonly int[] ITEM_CREATE_COUNTS = new int[17]
	{
		0, 16, 16, 16, 16, 16, 16, 16, 8, 8,
		8, 0, 8, 2, 8, 8, 32
	};

	private bool _isBattle;

	private AddItemToPlayerRequestExecuter _addItemToPlayerRequestExecuter = new AddItemToPlayerRequestExecuter();

	public const int INVALID_ITEM_ID = -1;

	public int itemCount
	{
		get
		{
			if (_items == null)
			{
				return 0;
			}
			return _items.Length;
		}
	}

	public Item[] items
	{
		get
		{
			if (_items == null)
			{
				return null;
			}
			return _items;
		}
	}

	/// <summary>
	/// True once create has stepped through all 17 phases.
	/// </summary>
	public bool isCreated
	{
		get
		{
			return _createdItemType == 17;
		}
	}

	/// <summary>
	/// Expects initItemBuffer to have run, since it walks _items directly. Gives each slot its
	/// index, the map and the controllers, and wires the request executer.
	/// </summary>
	public void init(ItemInfoTable itemInfos, bool isClassic, Map map, PlayerController player)
	{
		setItemInfos(itemInfos);
		_map = map;
		for (int i = 0; i < _items.Length; i++)
		{
			Item item = _items[i];
			if (item != null)
			{
				item.init(i, isClassic, _map, this, player);
			}
		}
		_addItemToPlayerRequestExecuter.setControllers(this, player);
	}

	/// <summary>
	/// Allocates the 100 slots and the empty model pools, which create fills later; at most 8
	/// pickup requests can be queued per frame.
	/// </summary>
	public void initItemBuffer(Transform root)
	{
		_itemRoot = root;
		_items = new Item[100];
		for (int i = 0; i < _items.Length; i++)
		{
			Item item = new Item();
			_items[i] = item;
		}
		_createdItemCount = 0;
		int typeCount = 17;
		_models = new Item.Model[typeCount][];
		_lastUseItemModelIndices = new int[typeCount];
		for (int j = 0; j < typeCount; j++)
		{
			_lastUseItemModelIndices[j] = 0;
			if (ITEM_CREATE_COUNTS.isValidIndex(j))
			{
				int createCount = ITEM_CREATE_COUNTS[j];
				if (createCount > 0)
				{
					_models[j] = new Item.Model[createCount];
				}
			}
		}
		int requestMax = 8;
		_addItemToPlayerRequestExecuter.init(requestMax);
		_addItemToPlayerRequestExecuter.reset();
	}

	/// <summary>
	/// Example: weights 3, 5 and 0 give a sum of 8.
	/// </summary>
	public void setItemInfos(ItemInfoTable itemInfos)
	{
		_itemInfos = itemInfos;
		_weightSum = 0u;
		if (_itemInfos != null)
		{
			foreach (ItemInfo value in _itemInfos.Values)
			{
				_weightSum += value.appearanceRatioWeight;
			}
		}
	}

	public void setItemRoot(Transform root)
	{
		_itemRoot = root;
		if (_items != null)
		{
			for (int i = 0; i < _items.Length; i++)
			{
				Item item = _items[i];
				if (item != null)
				{
					item.setParent(_itemRoot);
				}
			}
		}
		if (_models == null)
		{
			return;
		}
		for (int j = 0; j < _models.Length; j++)
		{
			Item.Model[] models = _models[j];
			if (models == null)
			{
				continue;
			}
			for (int k = 0; k < models.Length; k++)
			{
				Item.Model model = models[k];
				if (model != null)
				{
					model.setParent(_itemRoot);
				}
			}
		}
	}

	/// <summary>
	/// Call repeatedly with a deadline in realtimeSinceStartup seconds. Each call works on one
	/// phase, or part of it, and returns once the deadline has passed, keeping _createdItemCount so
	/// the next call continues. Phase 0 calls create on each slot; later phases instantiate the
	/// type's model prefab into every pool slot, parented under the item root and hidden. A phase
	/// with no pool or no model prefab simply advances.
	/// </summary>
	public void create(Item.CreateInfo createInfo, float timeLimit)
	{
		if (_items == null || _createdItemType >= 17)
		{
			return;
		}
		if (_createdItemType == 0)
		{
			for (int i = _createdItemCount; i < _items.Length; i++)
			{
				Item item = _items[i];
				if (item != null)
				{
					item.create(createInfo);
					_createdItemCount++;
					// Checked after each object, so every call makes at least one before giving up
					// its time.
					if (Time.realtimeSinceStartup >= timeLimit)
					{
						return;
					}
				}
			}
		}
		else if (_models != null && _models.isValidIndex(_createdItemType) && _models[_createdItemType] != null)
		{
			// Returns without advancing, so the same type is tried again on the next call.
			if (createInfo.prefabs == null || !createInfo.prefabs.isValidIndex(_createdItemType))
			{
				return;
			}
			ItemTypedef.TYPE type = (ItemTypedef.TYPE)_createdItemType;
			Item.Model[] models = _models[_createdItemType];
			int modelCount = models.Length;
			Item.CreateInfo.Prefabs prefabs = createInfo.prefabs[_createdItemType];
			if (prefabs.modelPrefab != null)
			{
				for (int j = _createdItemCount; j < modelCount; j++)
				{
					GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(prefabs.modelPrefab);
					Animator component = gameObject.GetComponent<Animator>();
					Item.Model model = new Item.Model(type, j, gameObject, component);
					model.setParent(_itemRoot);
					model.setActive(isActive: false);
					models[j] = model;
					_createdItemCount++;
					if (Time.realtimeSinceStartup >= timeLimit)
					{
						return;
					}
				}
			}
		}
		// Reached only when the phase finished, so the next call starts the next type from slot 0.
		_createdItemType++;
		_createdItemCount = 0;
	}

	/// <summary>
	/// Destroys and drops all slots and the info table and rewinds create to phase 0; the model
	/// pools are left as they are.
	/// </summary>
	public void destroy()
	{
		if (_items != null)
		{
			for (int i = 0; i < _items.Length; i++)
			{
				_items[i].destroy();
				_items[i] = null;
			}
			_items = null;
		}
		if (_itemInfos != null)
		{
			_itemInfos.Clear();
			_itemInfos = null;
		}
		_createdItemType = 0;
		_createdItemCount = 0;
	}

	public void pause()
	{
		if (_items == null)
		{
			return;
		}
		for (int i = 0; i < _items.Length; i++)
		{
			Item item = _items[i];
			if (item != null)
			{
				item.pause();
			}
		}
	}

	public void resume()
	{
		if (_items == null)
		{
			return;
		}
		for (int i = 0; i < _items.Length; i++)
		{
			Item item = _items[i];
			if (item != null)
			{
				item.resume();
			}
		}
	}

	/// <summary>
	/// Resolves queued pickups first, then ticks visible items in slot order, stopping once
	/// _activeItemCount items have been updated so later slots are not scanned.
	/// </summary>
	public void update()
	{
		_addItemToPlayerRequestExecuter.execute();
		int index = 0;
		int updatedCount = 0;
		while (index < _items.Length && updatedCount < _activeItemCount)
		{
			Item item = _items[index];
			if (item != null && item.isVisible)
			{
				item.update();
				updatedCount++;
			}
			index++;
		}
	}

	/// <summary>
	/// Removes every slot's item; every _items entry must be non-null here.
	/// </summary>
	public void removeAll()
	{
		if (_items != null)
		{
			for (int i = 0; i < _items.Length; i++)
			{
				_items[i].remove();
			}
			_createdItemCount = 0;
		}
	}

	/// <summary>
	/// Returns every slot to its reset state and clears the active count, the round-robin start,
	/// the battle flag and the queued requests.
	/// </summary>
	public void resetAll()
	{
		if (_items != null)
		{
			for (int i = 0; i < _items.Length; i++)
			{
				Item item = _items[i];
				if (item != null)
				{
					item.reset();
				}
			}
			_activeItemCount = 0;
			_lastUseItemIndex = 0;
			_isBattle = false;
			_addItemToPlayerRequestExecuter.reset();
		}
	}

	public void resetRequest()
	{
		_addItemToPlayerRequestExecuter.reset();
	}

	/// <summary>
	/// Picks a type by cumulative weight. For example, with weights 3 and 5 the roll falls in 0..7;
	/// rolls 0 to 2 choose the first type and 3 to 7 the second. With _weightSum at 0 no type is
	/// chosen and nothing is put.
	/// </summary>
	public bool putRandom(IntVector3 idx, out int itemId)
	{
		itemId = -1;
		if (_itemInfos == null)
		{
			return false;
		}
		ItemTypedef.TYPE tYPE = ItemTypedef.TYPE.INVALID;
		RandomManager instance = SingletonBase<RandomManager>.getInstance();
		uint num = (uint)instance.range(0, (int)_weightSum);
		uint num2 = 0u;
		// A zero-weight type never becomes the pick, because adding zero cannot push the running
		// sum past a roll that the earlier sum did not pass.
		foreach (ItemInfo value in _itemInfos.Values)
		{
			num2 += value.appearanceRatioWeight;
			if (num2 > num)
			{
				tYPE = value.type;
				break;
			}
		}
		// Reached when no running sum passed the roll, as with an empty table.
		if (tYPE == ItemTypedef.TYPE.INVALID)
		{
			return false;
		}
		return put(tYPE, idx, out itemId);
	}

	/// <summary>
	/// Fails with no side effects if the type is INVALID or missing from the table, no slot is
	/// free, or the type has no prefab. Otherwise uses a free pooled model, or instantiates the
	/// prefab as a one-off model with id -1, which onRemoveItem destroys instead of pooling.
	/// </summary>
	public bool put(ItemTypedef.TYPE itemType, IntVector3 idx, out int itemId)
	{
		itemId = -1;
		if (itemType == ItemTypedef.TYPE.INVALID)
		{
			return false;
		}
		if (_items == null)
		{
			return false;
		}
		if (_itemInfos == null)
		{
			return false;
		}
		ItemInfo itemInfo = ItemInfo.INVALID_INFO;
		if (!_itemInfos.tryGetInfo(itemType, out itemInfo))
		{
			return false;
		}
		int puttableId = findPuttableItemId();
		if (puttableId == -1)
		{
			return false;
		}
		if (itemInfo.prefab == null)
		{
			return false;
		}
		Item.Model model = getModel(itemType);
		if (model == null)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(itemInfo.prefab);
			Animator component = gameObject.GetComponent<Animator>();
			model = new Item.Model(itemType, -1, gameObject, component);
		}
		Item item = getItem(puttableId);
		if (item == null)
		{
			return false;
		}
		Item.PutInfo info = new Item.PutInfo
		{
			itemType = itemType,
			isPositive = itemInfo.isPositive,
			idx = idx
		};
		if (!item.put(info, model))
		{
			return false;
		}
		// The model leaves its pool only after the slot accepted it, so a failed put leaves the
		// pool unchanged; for a one-off model id -1 is out of range and nothing changes.
		onTransferModelToItem(model);
		itemId = puttableId;
		return true;
	}

	/// <summary>
	/// Same checks and model choice as put, but the model goes to the slot's directLift.
	/// </summary>
	public bool directLift(ItemTypedef.TYPE itemType, IntVector3 idx, out int itemId)
	{
		itemId = -1;
		if (itemType == ItemTypedef.TYPE.INVALID)
		{
			return false;
		}
		if (_items == null)
		{
			return false;
		}
		if (_itemInfos == null)
		{
			return false;
		}
		int key = (int)itemType;
		if (!_itemInfos.ContainsKey(key))
		{
			return false;
		}
		int puttableId = findPuttableItemId();
		if (puttableId == -1)
		{
			return false;
		}
		ItemInfo itemInfo = _itemInfos[key];
		if (itemInfo.prefab == null)
		{
			return false;
		}
		Item.Model model = getModel(itemType);
		if (model == null)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(itemInfo.prefab);
			Animator component = gameObject.GetComponent<Animator>();
			model = new Item.Model(itemType, -1, gameObject, component);
		}
		Item item = getItem(puttableId);
		if (item == null)
		{
			return false;
		}
		Item.PutInfo info = new Item.PutInfo
		{
			itemType = itemType,
			isPositive = itemInfo.isPositive,
			idx = idx
		};
		if (!item.directLift(info, model))
		{
			return false;
		}
		onTransferModelToItem(model);
		itemId = puttableId;
		return true;
	}

	/// <summary>
	/// Places a skull and starts it bouncing along cross(forward, AXIS_Y), which is perpendicular
	/// to forward around the vertical axis. If the bounce cannot start, the skull is removed again
	/// so no stray item stays on the map.
	/// </summary>
	public bool dropSkull(IntVector3 idx, IntVector3 forward)
	{
		int itemId = -1;
		if (!put(ItemTypedef.TYPE.SKULL, idx, out itemId))
		{
			return false;
		}
		Item item = getItem(itemId);
		if (item == null)
		{
			return false;
		}
		if (!item.startBounce(IntVector3.cross(forward, IntVector3.AXIS_Y), addToOverlappingPlayerEnable: false))
		{
			item.remove();
			return false;
		}
		return true;
	}

	/// <summary>
	/// dispItem, undispItem and destroyItem act on the item the map holds at that cell and do
	/// nothing when there is no map or no item there.
	/// </summary>
	public void dispItem(IntVector3 idx)
	{
		Map.MapElement mapElement = getMapElement(idx);
		if (mapElement != null && mapElement.isExistItem)
		{
			mapElement.item.setVisible(isVisible: true);
		}
	}

	public void undispItem(IntVector3 idx)
	{
		Map.MapElement mapElement = getMapElement(idx);
		if (mapElement != null && mapElement.isExistItem)
		{
			mapElement.item.setVisible(isVisible: false);
		}
	}

	public void destroyItem(IntVector3 idx)
	{
		Map.MapElement mapElement = getMapElement(idx);
		if (mapElement != null && mapElement.isExistItem)
		{
			mapElement.item.destroy();
		}
	}

	/// <summary>
	/// Queues a pickup that the next update resolves; the item's itemIndex is its slot id.
	/// </summary>
	public void addItemToPlayerRequest(Item item, int targetPlayerIndex)
	{
		if (item != null)
		{
			_addItemToPlayerRequestExecuter.add(new AddItemToPlayerRequestParam
			{
				targetItemIndex = item.itemIndex,
				targetPlayerIndex = targetPlayerIndex
			});
		}
	}

	/// <summary>
	/// Appends the positions of visible items to targets from startIndex, stops when the array is
	/// full, and returns how many it wrote. Example: length 10, startIndex 8 and three visible
	/// items write two positions and return 2.
	/// </summary>
	public int getCameraTargets(ref Vector3[] targets, int startIndex)
	{
		if (_items == null)
		{
			return 0;
		}
		int writtenCount = 0;
		for (int i = 0; i < _items.Length; i++)
		{
			Item item = _items[i];
			if (item != null && item.isVisible)
			{
				int takeIndex = startIndex + writtenCount;
				if (targets.Length <= takeIndex)
				{
					break;
				}
				targets[takeIndex] = item.pos;
				writtenCount++;
			}
		}
		return writtenCount;
	}

	/// <summary>
	/// Null for -1 or any out-of-range id, so callers can pass the id from a failed put.
	/// </summary>
	public Item getItem(int itemId)
	{
		if (_items == null || itemId == -1 || itemId < 0 || itemId >= _items.Length)
		{
			return null;
		}
		return _items[itemId];
	}

	/// <summary>
	/// Called when an item gives back its model: pooled models go back into their pool slot under
	/// the item root and hidden, while one-offs with id -1 are destroyed.
	/// </summary>
	public void onRemoveItem(Item.Model model)
	{
		if (model == null)
		{
			return;
		}
		int id = model.id;
		if (id == -1)
		{
			model.destroy();
			model = null;
			return;
		}
		int typeIndex = (int)model.type;
		if (_models != null && _models.isValidIndex(typeIndex) && _models[typeIndex] != null && _models[typeIndex].isValidIndex(id))
		{
			_models[typeIndex][id] = model;
			model.setParent(_itemRoot);
			model.setActive(isActive: false);
		}
	}

	/// <summary>
	/// Rebuilds the active count from the visible slots and restarts round-robin placement at slot
	/// 0.
	/// </summary>
	public void setupBattle()
	{
		_activeItemCount = 0;
		for (int i = 0; i < _items.Length; i++)
		{
			Item item = _items[i];
			if (item != null && item.isVisible)
			{
				_activeItemCount++;
			}
		}
		_lastUseItemIndex = 0;
	}

	public void startBattle()
	{
		_isBattle = true;
	}

	public void endBattle()
	{
		_isBattle = false;
	}

	public void onActivateItem()
	{
		_activeItemCount++;
	}

	public void onDeactivateItem()
	{
		_activeItemCount--;
	}

	/// <summary>
	/// Sounds are allowed only between startBattle and endBattle; resetAll also clears the flag.
	/// </summary>
	public bool isPermitPlaySe()
	{
		return _isBattle;
	}

	/// <summary>
	/// Counts the slots whose type matches, whether visible or not.
	/// </summary>
	public int countItemsByItemType(ItemTypedef.TYPE itemType)
	{
		if (_items == null)
		{
			return 0;
		}
		int itemCount = 0;
		for (int i = 0; i < _items.Length; i++)
		{
			Item item = _items[i];
			if (item != null && item.type == itemType)
			{
				itemCount++;
			}
		}
		return itemCount;
	}

	private Map.MapElement getMapElement(IntVector3 idx)
	{
		if (_map == null)
		{
			return null;
		}
		return _map.getMapElement(idx);
	}

	/// <summary>
	/// Returns the next pooled model of the type, round-robin from the last one handed out, or null
	/// when the type has no pool or all its models are lent out. Example: a pool of 8, start 6,
	/// slots 6 and 7 empty and slot 0 filled returns slot 0 and sets the next start to 1.
	/// </summary>
	private Item.Model getModel(ItemTypedef.TYPE type)
	{
		int typeIndex = (int)type;
		if (_models == null || !_models.isValidIndex(typeIndex) || _models[typeIndex] == null || _lastUseItemModelIndices == null || !_lastUseItemModelIndices.isValidIndex(typeIndex))
		{
			return null;
		}
		Item.Model[] models = _models[typeIndex];
		int modelCount = models.Length;
		int modelIndex = _lastUseItemModelIndices[typeIndex];
		for (int i = 0; i < modelCount; i++, modelIndex = (modelIndex + 1) % modelCount)
		{
			Item.Model model = models[modelIndex];
			if (model != null)
			{
				_lastUseItemModelIndices[typeIndex] = (modelIndex + 1) % modelCount;
				return model;
			}
		}
		return null;
	}

	/// <summary>
	/// Scans slots round-robin from _lastUseItemIndex and returns the first puttable one without
	/// moving the start past it, so the next search begins at that slot; requires _items to be
	/// allocated.
	/// </summary>
	private int findPuttableItemId()
	{
		int itemCount = _items.Length;
		for (int i = 0; i < itemCount; i++, _lastUseItemIndex = (_lastUseItemIndex + 1) % itemCount)
		{
			Item item = _items[_lastUseItemIndex];
			if (item.isPuttable)
			{
				return _lastUseItemIndex;
			}
		}
		return -1;
	}

	/// <summary>
	/// Nulls the model's pool slot so getModel cannot hand it out again while an item holds it.
	/// </summary>
	private void onTransferModelToItem(Item.Model model)
	{
		if (model == null)
		{
			return;
		}
		int typeIndex = (int)model.type;
		if (_models != null && _models.isValidIndex(typeIndex))
		{
			int id = model.id;
			Item.Model[] models = _models[typeIndex];
			if (models != null && models.isValidIndex(id))
			{
				models[id] = null;
			}
		}
	}
}
