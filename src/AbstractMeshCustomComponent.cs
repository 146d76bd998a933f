/*
 * Copies baked per-vertex normals and extension vectors from a MeshExtendData asset into UV
 * channels 2 and 3 of a mesh that each subclass supplies through getTargetMesh. execute is the
 * single entry point. It returns without changes when the asset, the mesh, the vertex array or the
 * normals are missing. Otherwise it fits both arrays to the mesh's vertex count before writing
 * them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// カスタマイズすべきメッシュリソースの抽象クラス
/// </summary>
public abstract class AbstractMeshCustomComponent : MonoBehaviour {
    #region field
    /// <summary>
    /// When left unassigned, execute returns before touching any mesh.
    /// </summary>
    [SerializeField]
    private MeshExtendData _meshExtendData = null; // 行法線、法線延長用ベクトルの保持場所
    #endregion

    #region property
    /// <summary>
    /// 行法線、法線延長用ベクトルの保持場所(読み取り専用)
    /// </summary>
    public MeshExtendData meshOutlineExtendVectors {
        get {
            return _meshExtendData;
        }
    }
    #endregion

    #region public method
    /// <summary>
    /// 拡張ベクトル/行法線を割り当てる
    /// ※基底クラスとして、各メッシュ固有に実行必須の処理はここに記載する。
    /// ※外部から子派生されたクラスに対して行わせたい処理は、爆弾を埋める処理でもあるので
    ///   execute()を継承してはならない(syncronized なイメージ)。
    ///   外部処理を行わせたい場合、それ用の抽象メソッドを定義すること(postExecute等)。
    /// </summary>
    public void execute() {
        // nullチェック
        if (_meshExtendData == null) {
            return;
        }
        Mesh mesh = getTargetMesh();
        if (mesh == null || mesh.vertices == null) {
            return;
        }

        // 拡張/行の各頂点情報を取得
        Vector3[] orgNormals    = _meshExtendData.orgNormals;
        Vector3[] extendVectors = _meshExtendData.extendVectors;

        // nullチェック(拡張は考慮しない)
        if (orgNormals == null) {
            return;
        }
        // null(拡張) -> 要素数分作る
        if (extendVectors == null) {
            // Missing extension vectors are replaced by zeros, one per vertex, so channel 3 is
            // still written.
            extendVectors = new Vector3[mesh.vertices.Length];
            for (int i = 0; i < extendVectors.Length; ++i) {
                extendVectors[i] = Vector3.zero;
            }
        }
        orgNormals    = orgNormals.Clone()    as Vector3[];
        extendVectors = extendVectors.Clone() as Vector3[];

        // Resizeで頂点数に一致させる
        if (mesh.vertices.Length != orgNormals.Length) {
            // Resize cuts extra entries or pads with zero vectors; for example 100 vertices and 80
            // normals give 20 trailing zeros.
            Array.Resize(ref orgNormals, mesh.vertices.Length);
        }
        if (mesh.vertices.Length != extendVectors.Length) {
            Array.Resize(ref extendVectors, mesh.vertices.Length);
        }

        // UVレイヤーへセット
        mesh.SetUVs(2, new List<Vector3>(orgNormals));
        // Both arrays now match the vertex count, as SetUVs needs.
        mesh.SetUVs(3, new List<Vector3>(extendVectors));
    }
    #endregion

    #region abstract method
    /// <summary>
    /// 変更対象のメッシュを取得する
    /// </summary>
    /// <returns>変更対象のメッシュ</returns>
    protected abstract Mesh getTargetMesh();
    #endregion
}
