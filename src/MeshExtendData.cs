/*
 * Serialized asset holding baked per-vertex original normals and outward extension vectors. Both
 * properties return the stored arrays themselves, not copies, so a caller that changes them alters
 * the asset's data.
 */
using UnityEngine;

/// <summary>
/// Baked拡張メッシュリソース
/// </summary>
public class MeshExtendData : ScriptableObject {
    #region field
    /// <summary>
    /// オリジナルの法線
    /// </summary>
    [SerializeField]
    private Vector3[]    _orgNormals    = null;
    /// <summary>
    /// 外向き拡張ベクトル
    /// </summary>
    [SerializeField]
    private Vector3[]    _extendVectors = null;
    #endregion

    #region property
    public Vector3[] orgNormals {
        get {
            return _orgNormals;
        }
    }
    /// <summary>
    /// 外向き拡張ベクトル
    /// </summary>
    public Vector3[] extendVectors {
        get {
            return _extendVectors;
        }
    }
    #endregion
}
