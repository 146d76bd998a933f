/*
 * Packs several square thumbnails side by side in one RenderTexture drawn by a given camera, and
 * hands out handles that map to a slot's UV rect and to a world-space center in front of that
 * camera. init builds the texture, the slot rects and the camera setup. addThumbnail claims the
 * first inactive slot and notifies an optional IOverrideObject, which then receives onUpdate from
 * update and onDestroy from removeThumbnail or destroy. Removing a slot clears its handle, so
 * stale handles fail isValidHandle and the getters return defaults.
 */
using UnityEngine;

/// <summary>
/// 3D空間上に配置する用のサムネイル
/// ・発行したハンドルにUV情報が管理されている
/// </summary>
public class Thumbnail3d
{
  /// <summary>
  /// Returned by getUV for a handle that is not valid.
  /// </summary>
  public static readonly Rect INVALID_UV = new Rect(0f, 0f, 0f, 0f);
  private const int INVALID_THUMBNAIL_INDEX = -1;

  private RenderTexture _texture;
  private ThumbnailData[] _thumbnails = null;
  private float _size3d;
  private Camera _textureCamera = null;

  public RenderTexture texture { get { return _texture; } }

  public void init(int thumbnailCount, float size3d, int thumbnailSize, Camera textureCamera, int depth)
  {
    // Without a camera nothing is set; with a count of 0 only the 3D size is kept, and
    // addThumbnail then returns null.
    if(textureCamera == null) {
      return;
    }
    _size3d = size3d;
    if(thumbnailCount == 0) {
      return;
    }
    // 1:1のテクスチャを複数個横並びにしながら描画を行うテクスチャの作成
    float thumbnailUVSpan = 1f / thumbnailCount;
    _thumbnails = new ThumbnailData[thumbnailCount];
    for(int i = 0; i < thumbnailCount; i++) {
      _thumbnails[i].isActive = false;
      // Example: 4 thumbnails give a span of 0.25, so slot 2 covers u from 0.5 to 0.75 over the
      // full height.
      _thumbnails[i].uvRect = new Rect(thumbnailUVSpan * i, 0f, thumbnailUVSpan, 1f);
    }
    // ハンドル１つあたりの大きさ、ハンドルの個数、深度
    _texture = new RenderTexture(thumbnailSize * thumbnailCount, thumbnailSize, depth);
    _texture.enableRandomWrite = false;

    _textureCamera = textureCamera;
    _textureCamera.enabled = true;
    textureCamera.aspect = (_texture.width / _texture.height);
    textureCamera.targetTexture = _texture;
    // (テクスチャ中の)所定の位置にオブジェクトを移動
    _textureCamera.transform.position = new Vector3((thumbnailCount + 1) * (size3d * 0.5f), _textureCamera.transform.position.y, _textureCamera.transform.position.z);
    // An orthographic half-height of size3d / 2 makes the view size3d units tall, matching one
    // slot's 3D size.
    _textureCamera.orthographicSize = size3d * 0.5f;
  }

  public IHandle addThumbnail(IOverrideObject overrideObject)
  {
    if(_thumbnails == null) {
      return null;
    }

    // Slot centers are spaced size3d apart around the camera: with 4 slots of size 2,
    // thumbnail3dOffset is 4 and rotOffset is 1, so slot 0 sits at x -3 and slot 3 at x +3 from
    // the camera, each size3d ahead in z.
    float thumbnail3dOffset = _size3d * _thumbnails.Length * 0.5f;
    float rotOffset = _size3d * 0.5f;
    for(int i = 0; i < _thumbnails.Length; i++) {
      if(_thumbnails[i].isActive) {
        continue;
      }
      _thumbnails[i].isActive = true;
      // override object refferrence
      _thumbnails[i].overrideObject = overrideObject;
      Vector3 offset = Vector3.zero;
      if(_textureCamera != null) {
        offset = _textureCamera.transform.position;
      }
      _thumbnails[i].centerPos = offset + new Vector3(i * _size3d - thumbnail3dOffset + rotOffset, 0f, _size3d);
      ThumbnailHandle handle = new ThumbnailHandle(i);
      _thumbnails[i].handle = handle;
      if(overrideObject != null) {
        // Called after the slot is filled so the callback can already use getUV and getCenterPos
        // with the handle.
        overrideObject.onCreate(this, handle);
      }
      return handle;
    }
    return null; // サムネイルがあふれる
  }

  /// <summary>
  /// サムネイル描画物削除
  /// </summary>
  /// <param name="handle"></param>
  public void removeThumbnail(IHandle handle)
  {
    if(!isValidHandle(handle)) {
      return;
    }
    ThumbnailHandle thumbnailHandle = handle as ThumbnailHandle;
    int index = thumbnailHandle.index;
    IOverrideObject overrideObject = _thumbnails[index].overrideObject;
    // onDestroy runs while the slot is still active, so the handle stays valid inside the
    // callback.
    if(overrideObject != null) {
      overrideObject.onDestroy(this, _thumbnails[index].handle);
    }
    // The slot is free for the next addThumbnail, and the old handle no longer names it.
    _thumbnails[index].isActive = false;
    _thumbnails[index].overrideObject = null;
    thumbnailHandle.clear();
  }


  /// <summary>
  /// サムネイル描画物削除
  /// </summary>
  public void destroy()
  {
    if(_thumbnails != null) {
      for(int i = 0; i < _thumbnails.Length; i++) {
        // Each active slot goes through removeThumbnail so its override object gets onDestroy
        // before the array is dropped.
        ThumbnailHandle tmphandle = _thumbnails[i].handle;
        if(!isValidHandle(tmphandle)) {
          continue;
        }
        removeThumbnail(tmphandle);
      }
      _thumbnails = null;
    }
    if(_texture != null) {
      UnityEngine.Object.Destroy(_texture);
      _texture = null;
    }
    _size3d = 0f;
  }

  //全サムネイルの更新 前提条件として、LateUpdateの終了時点でカメラの位置が完全に確定している必要がある
  public void update()
  {
    if(_thumbnails == null) {
      return;
    }
    // Only active slots that have an override object receive onUpdate.
    for(int i = 0; i < _thumbnails.Length; i++) {
      if(!_thumbnails[i].isActive) {
        continue;
      }
      IOverrideObject overrideObject = _thumbnails[i].overrideObject;
      if(overrideObject == null) {
        continue;
      }
      overrideObject.onUpdate(this, _thumbnails[i].handle);
    }
  }

  /// <summary>
  /// サムネイルのuv情報取得
  /// </summary>
  /// <param name="handle"></param>
  /// <returns></returns>
  public Rect getUV(IHandle handle)
  {
    if(!isValidHandle(handle)) {
      return INVALID_UV;
    }
    ThumbnailHandle thumbnailHandle = handle as ThumbnailHandle;
    return _thumbnails[thumbnailHandle.index].uvRect;
  }

  /// <summary>
  /// サムネイルの中心位置取得(3d ワールド空間)
  /// </summary>
  /// <param name="handle"></param>
  /// <returns></returns>
  public Vector3 getCenterPos(IHandle handle)
  {
    if(!isValidHandle(handle)) {
      return Vector3.zero;
    }
    ThumbnailHandle thumbnailHandle = handle as ThumbnailHandle;
    return _thumbnails[thumbnailHandle.index].centerPos;
  }


  /// <summary>
  /// オーバーライドオブジェクトを取得
  /// </summary>
  /// <param name="handle"></param>
  /// <returns></returns>
  public IOverrideObject getOverrideObject(IHandle handle)
  {
    if(!isValidHandle(handle)) {
      return null;
    }
    ThumbnailHandle thumbnailHandle = handle as ThumbnailHandle;
    return _thumbnails[thumbnailHandle.index].overrideObject;
  }


  /// <summary>
  /// ハンドルが正しいか確認する
  /// </summary>
  /// <param name="handle"></param>
  /// <returns></returns>
  public bool isValidHandle(IHandle handle)
  {
    ThumbnailHandle thumbnailHandle = handle as ThumbnailHandle;
    // A foreign handle type becomes null through as; a removed slot fails the isActive test, and
    // its cleared handle carries index -1.
    return thumbnailHandle != null && _thumbnails.isValidIndex(thumbnailHandle.index) && _thumbnails[thumbnailHandle.index].isActive;
  }

  private struct ThumbnailData
  {
    public bool isActive;
    public Rect uvRect;
    public Vector3 centerPos;
    public IOverrideObject overrideObject;
    /// <summary>
    /// The handle issued for this slot, kept so removeThumbnail and destroy can pass that same
    /// object to onDestroy.
    /// </summary>
    public ThumbnailHandle handle;
  }


  /// <summary>
  /// サムネイル描画中に任意で使用可能な関数を集めたクラス
  /// </summary>
  public interface IOverrideObject
  {
    void onCreate(Thumbnail3d thumbnail3d, IHandle handle);
    void onUpdate(Thumbnail3d thumbnail3d, IHandle handle);
    void onDestroy(Thumbnail3d thumbnail3d, IHandle handle);
  }

  /// <summary>
  /// ハンドル
  /// </summary>
  private class ThumbnailHandle : IHandle
  {
    int _index = INVALID_THUMBNAIL_INDEX;
    public ThumbnailHandle(int index) { _index = index; }
    public int index { get { return _index; } }
    public void clear()
    {
      // Clearing the index keeps this handle from matching a slot that addThumbnail later gives to
      // a new handle.
      _index = INVALID_THUMBNAIL_INDEX;
    }
  }
}
