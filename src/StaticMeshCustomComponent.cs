/*
 * Gives AbstractMeshCustomComponent the shared mesh of a MeshFilter, set in the inspector or
 * through setMeshFilter before execute runs. Without a filter, execute does nothing, and UV writes
 * affect every user of that shared mesh.
 */
using UnityEngine;

/// <summary>
/// スタティックメッシュリソース
/// </summary>
public class StaticMeshCustomComponent : AbstractMeshCustomComponent
{
    #region field
    [SerializeField]
    private MeshFilter _targetMeshFilter = null;
    #endregion

    #region public method
    public void setMeshFilter (MeshFilter meshFilter) {
        _targetMeshFilter = meshFilter;
    }
    #endregion

    #region overrride AbstractMeshCustomComponent method
    /// <summary>
    /// 名前の通り対象スタティックメッシュの取得
    /// </summary>
    /// <returns>対象スタティックメッシュ</returns>
    protected override Mesh getTargetMesh () {
        if ( _targetMeshFilter == null ) {
            return null;
        }
        return _targetMeshFilter.sharedMesh;
    }
    #endregion
}
