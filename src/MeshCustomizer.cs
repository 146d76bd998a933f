/*
 * Runs execute on each assigned mesh custom component in array order, so every component copies
 * its baked vectors into its own mesh; null slots are skipped and an unassigned array does
 * nothing.
 */
using UnityEngine;

/// <summary>
/// メッシュのカスタマイザ
/// </summary>
public class MeshCustomizer : MonoBehaviour {
    #region field
    [SerializeField]
    private AbstractMeshCustomComponent[] _meshCustomComponents = null;
    #endregion
    #region public method
    /// <summary>
    /// 指定されたメッシュに拡張を割り当てる
    /// </summary>
    public void execute() {
        if(_meshCustomComponents == null) {
            return;
        }
        for (int j = 0; j < _meshCustomComponents.Length; j++) {
            AbstractMeshCustomComponent component = _meshCustomComponents[j];
            if (component == null) {
                continue;
            }
            component.execute();
        }
    }
    #endregion
}
