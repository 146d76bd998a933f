/*
 * Serves as SoundManager's quasi-3D listener, judging audibility by a camera frustum, and lets the
 * mouse steer an isometric camera. Start runs init, which loads the resource manifest, then the
 * sound settings, then the packs, waiting a frame at a time for each, and registers this object
 * only after all of them have loaded. isInMinRolloffRange and isInMaxRolloffRange test a world
 * point against _camera's frustum at half and at full field of view. OnDestroy unregisters the
 * listener and unloads the packs and settings.
 */
using System.Collections.Generic;

using UnityEngine;
using System.Collections;

/// <summary>
/// 3Desque サウンドテスト用クラス.
/// </summary>
public partial class Quasi3DSoundTest : MonoBehaviour, SoundManager.IQuasi3DSoundListner
{
    /// <summary> ズーム速度. </summary>
    public const float TARGET_LENGTH_CHANGE_SPEED   = 20.0f;

    /// <summary> カメラの画角に対する聞こえ始める距離の割合. </summary>
    public const float MIN_AUDIBLE_RANGE_FOV_RATE   = 0.5f;

    /// <summary> アイソメトリックカメラオブジェクトの参照. </summary>
    [SerializeField]
    private IsometricViewCamera _iCamera;

    /// <summary> 3Dサウンドビューカメラ. </summary>
    [SerializeField]
    private Camera              _camera;

    /// <summary>
    /// Pack names handed to loadPacks in init and then polled with isLoadedPack.
    /// </summary>
    private List<string>        _soundPacks     = new List<string>();

    /// <summary>
    /// 聞こえ始めが制限される最小距離を取得する.
    /// </summary>
    /// <param name="point">聞こえ始まる最小距離を取得したい3d空間の決める場所</param>
    /// <param name="distance">(out)距離を取得したい決めた場所からの3dサウンドビューカメラまでの距離(ローカルスケール)</param>
    /// <returns>3Dサウンドビューカメラの聞こえ始まる最小距離内に決めた場所が含まれるかどうか</returns>
    public bool isInMinRolloffRange (Vector3 point, out float distance)
    {
        distance = 0.0f;
        if(_camera == null)
        {
            return false;
        }

        // The inner range uses a narrower frustum: a 60 degree camera is tested at 30 degrees.
        return isInFrustum (point, _camera.fieldOfView * MIN_AUDIBLE_RANGE_FOV_RATE, out distance);
    }

    /// <summary>
    /// 聞こえ始めが制限される最大距離を取得する.
    /// </summary>
    /// <param name="point">聞こえ始まる最大距離を取得したい3d空間の決める場所</param>
    /// <param name="distance">(out)距離を取得したい決めた場所からの3dサウンドビューカメラまでの距離(ローカルスケール)</param>
    /// <returns>3Dサウンドビューカメラの聞こえ始まる最大距離内に決めた場所が含まれるかどうか</returns>
    public bool isInMaxRolloffRange (Vector3 point, out float distance)
    {
        distance = 0.0f;
        if (_camera == null)
        {
            return false;
        }

        return isInFrustum (point, _camera.fieldOfView, out distance);
    }

    /// <summary>
    /// 最初のフレーム更新の前に読込.
    /// </summary>
    private void Start()
    {
        StartCoroutine(init());
    }

    /// <summary>
    /// 初期化.
    /// </summary>
    private IEnumerator init()
    {
        // リソース管理準備.
        ResourceManager resMgr  = ResourceManager.getInstance();
        resMgr.init (Application.streamingAssetsPath + "/InAppAssets/", new string[0]);

        // InAppマニフェスト読込を開始.
        resMgr.loadManifest("InAppAssets");

        // マニフェスト読込を待つ.
        while (!resMgr.isLoadedManifest())
            yield return null;

        // サウンド管理準備.
        SoundManager sndMgr     = SoundManager.getInstance();

        // サウンド基本設定ファイル読込.
        sndMgr.loadSettings("sound/snd_settings_pack");

        // サウンド基本設定ファイル読込を待つ.
        while (!sndMgr.isLoadedSettings())
            yield return null;

        // パック読込開始.
        string[]    soundPacks      = _soundPacks.ToArray();
        // Packs are requested only after the settings file reports that it has loaded.
        sndMgr.loadPacks(soundPacks);

        // パック読み込み待ち.
        while (!sndMgr.isLoadedPack (soundPacks))
            yield return null;

        // 3Dサウンドリスナー登録.
        sndMgr.registerQuasi3DSoundListner (this);
    }

    /// <summary>
    /// 視錐台と点の当たり判定.
    /// </summary>
    /// <param name="fov">カメラ視野角</param>
    /// <param name="point">点</param>
    private bool isInFrustum (Vector3 point, float fov, out float distance)
    {
        // Moves the point into camera space, where Unity's camera looks along negative z, before
        // testing it against the frustum.
        point       = _camera.worldToCameraMatrix.MultiplyPoint(point);
        Vector2 v;
        bool res    = CollisionUtility.isHitFrustumAndPoint (fov, 
                                                             _camera.aspect,
                                                             point,
                                                             out v);

        // Keeps the smaller of the two components returned by CollisionUtility, as a non-negative
        // value.
        distance    = v.x < v.y ? v.x : v.y;
        distance    = Mathf.Abs(distance);

        return res;
    }

    /// <summary>
    /// フレーム更新.
    /// </summary>
    private void Update()
    {
        if(_iCamera == null)
        {
            return;
        }
        if (Input.GetMouseButton(0) && Input.GetMouseButton(1))
        {
            // Holding both buttons dollies the camera along its forward axis at half the mouse Y
            // movement; the right button alone spins the camera.
            _iCamera.targetMoveVec = _iCamera.transform.forward * Input.GetAxis("TOOL_MOUSE_MOVE_" + "Y");
            _iCamera.targetMoveVec *= 0.5f;
        }
        else if (Input.GetMouseButton(1)) // RightClick
        {
            _iCamera.cameraSpinVec = new Vector2(-Input.GetAxis("TOOL_MOUSE_MOVE_" + "X"), Input.GetAxis("TOOL_MOUSE_MOVE_" + "Y"));
        }
        // A positive zoom axis reduces targetLength by 20 per unit.
        _iCamera.targetLength -= Input.GetAxis("TOOL_CAMERA_ZOOM") * TARGET_LENGTH_CHANGE_SPEED;
        /// カメラの平行移動.
        if (Input.GetMouseButton(2)) // CenterClick
        {
            // Middle-button panning along the camera's right and up axes replaces any dolly vector
            // set above in the same frame.
            _iCamera.targetMoveVec = _iCamera.transform.right * -Input.GetAxis("TOOL_MOUSE_MOVE_" + "X") + _iCamera.transform.up * -Input.GetAxis("TOOL_MOUSE_MOVE_" + "Y");
            _iCamera.targetMoveVec *= 0.5f;
        }
    }

    private void OnDestroy ()
    {
        SoundManager    sndMgr  = SoundManager.getInstance();
        // Skipped when SoundManager.getInstance returns null.
        if(sndMgr != null)
        {
            sndMgr.unregisterQuasi3DSoundListner();
            sndMgr.unloadPacks(new string[0]);
            sndMgr.unloadSettings();
        }
    }
}
