/*
 * Holds scene settings for gameplay: demo data for the blue and red team starts and for the
 * result, team outline and rim-light parameters, and renderers for static culling.
 * startStaticCulling hides each target in the way its culling type says and saves its prior state
 * at the same index in _staticCullingInfos; endStaticCulling restores those saved values. Start
 * sizes the saved-state array from the targets, so before Start runs both culling methods return
 * at once. The force and ignore renderer lists are only exposed here; the culling methods do not
 * read them.
 */
using UnityEngine;

/// <summary>
/// GamePlay中に取得する初期環境情報
/// </summary>
public class GPEnvScene : EnvScene
{
    /// <summary>
    /// スタティックカリングで使用するタイプ
    /// </summary>
    public enum CULLING_TYPE
    {
        GAME_OBJECT_ACTIVE, // GameObject.SetActive
        RENDERER_ENABLED, // Renderer.Enabled
        SHADOW_CASTING_MODE, // Renderer.ShadowCastingMode
    }

    /// <summary>
    /// スタティックカリングの情報
    /// </summary>
    public struct StaticCullingInfo
    {
        /// <summary>
        /// Holds activeSelf or renderer.enabled, depending on the target's type; shadowCastingMode
        /// is used only by the shadow type.
        /// </summary>
        public bool active;
        public UnityEngine.Rendering.ShadowCastingMode shadowCastingMode;
    }

    // スタティックカリングの情報
    [System.Serializable]
    public struct StaticCullingTarget
    {
        public Renderer renderer; // 対象のRenderer
        public CULLING_TYPE cullingType; // カリングのタイプ
    }

    // デモデータ

    // 青チーム用
    public GPDemoDataComponent startBlueTeamDemoDataComponent
    {
        get { return _startBlueTeamDemoDataComponent; }
    }

    // 赤チーム用
    public GPDemoDataComponent startRedTeamDemoDataComponent
    {
        get { return _startRedTeamDemoDataComponent; }
    }

    // リザルト用
    public GPDemoDataComponent resultDemoDataComponent
    {
        get { return _resultDemoDataComponent; }
    }

    // スタティックカリングのターゲット
    public StaticCullingTarget[] staticCullingTargets
    {
        get { return _staticCullingTargets; }
        // Replacing the targets after Start can leave them a different length from the saved
        // states; both loops stop at the shorter length, so extra targets are skipped.
        set { _staticCullingTargets = value; }
    }

    // 強制スタティックカリングのターゲット
    public Renderer[] forceStaticCullingTargets
    {
        get { return _forceStaticCullingTargets; }
    }

    // 無視スタティックカリングのターゲット
    public Renderer[] ignoreStaticCullingTargets
    {
        get { return _ignoreStaticCullingTargets; }
    }

    // リムライトスタイルパラメータ
    public Player.CharacterModel.ShaderRimLightStyleParam rimLightStype
    {
        get { return _rimLightStyle; }
    }

    [SerializeField]
    private GPDemoDataComponent _startBlueTeamDemoDataComponent;

    [SerializeField]
    private GPDemoDataComponent _startRedTeamDemoDataComponent;

    [SerializeField]
    private GPDemoDataComponent _resultDemoDataComponent;

    // スタティックカリングの対象
    [SerializeField]
    private StaticCullingTarget[] _staticCullingTargets;

    // スタティックカリングの情報
    private StaticCullingInfo[] _staticCullingInfos;

    // 強制的にスタティックカリングするGameObjectのRender
    [SerializeField]
    private Renderer[] _forceStaticCullingTargets;

    // スタティックカリングを無視するGameObjectのRender
    [SerializeField]
    private Renderer[] _ignoreStaticCullingTargets;
    
    // 青チームのアウトラインパラメータ
    [SerializeField]
    private Player.CharacterModel.ShaderOutlineParam _blueTeamOutline;

    // 赤チームのアウトラインパラメータ
    [SerializeField]
    private Player.CharacterModel.ShaderOutlineParam _redTeamOutline;

    // リムライトスタイルパラメータ
    [SerializeField]
    private Player.CharacterModel.ShaderRimLightStyleParam _rimLightStyle;

    // Use this for initialization
    public void Start ()
    {
        // 情報の格納先の生成
        _staticCullingInfos = new StaticCullingInfo[_staticCullingTargets.Length];
    }

    /// <summary>
    /// Each call must be followed by endStaticCulling before the next one; a second start would
    /// save the already-culled values, and end would then restore those.
    /// </summary>
    public void startStaticCulling()
    {
        if (_staticCullingTargets == null || _staticCullingInfos == null)
        {
            return;
        }

        int i;

        for (i = 0; i < _staticCullingTargets.Length && i < _staticCullingInfos.Length; ++i)
        {
            var renderer = _staticCullingTargets[i].renderer;

            // 実体がない
            if (renderer == null)
            {
                // A missing renderer is skipped in both directions, so its slot is never used.
                continue;
            }

            switch (_staticCullingTargets[i].cullingType)
            {
                case CULLING_TYPE.GAME_OBJECT_ACTIVE:
                    {
                        // カリング前の値を保持
                        _staticCullingInfos[i].active = renderer.gameObject.activeSelf;

                        // ゲームオブジェクトのアクティブを切る
                        renderer.gameObject.SetActive(false);
                    }
                    break;
                case CULLING_TYPE.RENDERER_ENABLED:
                    {
                        // カリング前の値を保持
                        _staticCullingInfos[i].active = renderer.enabled;

                        // レンダラーを切る
                        renderer.enabled = false;
                    }
                    break;
                case CULLING_TYPE.SHADOW_CASTING_MODE:
                    {
                        // Saved before the Off check, so endStaticCulling restores the right mode
                        // either way.
                        _staticCullingInfos[i].shadowCastingMode = renderer.shadowCastingMode;

                        // A renderer that casts no shadows is left untouched.
                        if (renderer.shadowCastingMode == UnityEngine.Rendering.ShadowCastingMode.Off) {
                            break;
                        }

                        // シャドウキャストモードを影のみにする
                        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
                    }
                    break;
            }
        }
    }

    public void endStaticCulling()
    {
        if (_staticCullingTargets == null || _staticCullingInfos == null)
        {
            return;
        }

        int i;

        for (i = 0; i < _staticCullingTargets.Length && i < _staticCullingInfos.Length; ++i)
        {
            var renderer = _staticCullingTargets[i].renderer;

            // 実体がない
            if (renderer == null)
            {
                continue;
            }

            switch (_staticCullingTargets[i].cullingType)
            {
                case CULLING_TYPE.GAME_OBJECT_ACTIVE:
                    renderer.gameObject.SetActive(_staticCullingInfos[i].active);
                    break;
                case CULLING_TYPE.RENDERER_ENABLED:
                    renderer.enabled = _staticCullingInfos[i].active;
                    break;
                case CULLING_TYPE.SHADOW_CASTING_MODE:
                    renderer.shadowCastingMode = _staticCullingInfos[i].shadowCastingMode;
                    break;
            }
        }
    }

    // アウトラインパラメータを取得
    public Player.CharacterModel.ShaderOutlineParam getOutlineParam(MoveSceneParam.GPTeamParam.TEAM_TYPE team)
    {
        switch (team)
        {
            case MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE:
                return _blueTeamOutline;
            case MoveSceneParam.GPTeamParam.TEAM_TYPE.RED:
                return _redTeamOutline;
        }

        // Teams other than blue and red get a default-constructed parameter set.
        return new Player.CharacterModel.ShaderOutlineParam();
    }
}
