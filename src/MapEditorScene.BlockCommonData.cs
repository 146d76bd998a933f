using UnityEngine;

public partial class MapEditorScene
{
  /// <summary>
  /// The block size and properties of each map resource type, from the common battle pack that
  /// the init state loads; null until that pack is loaded.
  /// </summary>
  public BlockCommonDataTable blockCommonDataTable
  {
    get
    {
      var resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();
      return resourceManager.getAsset<BlockCommonDataTable>(_comBattleResHdl, "BlockCommonDataTable");
    }
  }

  /// <summary>
  /// The statue data, which the battles read too, from the same pack; null until it is loaded.
  /// </summary>
  public StatueDataTable statueDataTable
  {
    get
    {
      var resourceManager = SingletonBaseWithGameObject<ResourceManager>.getInstance();
      return resourceManager.getAsset<StatueDataTable>(_comBattleResHdl, "StatueDataTable");
    }
  }
}
