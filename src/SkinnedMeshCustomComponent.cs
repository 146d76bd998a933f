/*
 * Gives AbstractMeshCustomComponent the shared mesh of an assigned skinned mesh renderer, or null
 * when none is assigned. Because it is the shared mesh, UV writes from execute reach every
 * renderer using that mesh.
 */
using UnityEngine;

/// <summary>
/// カスタマイズするスキンメッシュリソース
/// </summary>
public class SkinnedMeshCustomComponent : AbstractMeshCustomComponent
{
    #region field
    [SerializeField]
    private SkinnedMeshRenderer _targetSkinnedMeshRenderer = null;
    #endregion

    #region overrived AbstractMeshCustomComponent method
    /// <summary>
    /// 名前の通り対象スキンメッシュの取得
    /// </summary>
    /// <returns>対象スキンメッシュ</returns>
    protected override Mesh getTargetMesh () {
        if ( _targetSkinnedMeshRenderer == null ) {
            return null;
        }
        return _targetSkinnedMeshRenderer.sharedMesh;
    }
    #endregion
}
