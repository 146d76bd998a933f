/*
 * Wraps one asset bundle file at baseDir plus a managed path, with load and unload requests queued
 * and carried out one at a time by the calc coroutine. Callers enqueue with request and then run
 * calc, which waits until no other run is active and a request exists, handles the front request,
 * and removes it only when finished. Loading reads the file, passes the bytes through
 * CryptoUtility.Crypto, loads the bundle from memory and then all its assets, reporting progress
 * in two halves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Resource {
	public enum STATE {
		NONE,
		LOADED,
		FAILED,
	};

	public struct Request {
		public enum TYPE {
			LOAD,
			UNLOAD_LOOSE,
			UNLOAD_ALL,
		}

		public TYPE type;
	}

	protected STATE _state = STATE.NONE;
	protected AssetBundle _asset = null;
	protected UnityEngine.Object[] _objs;
	protected float _progress = 0.0f;

	private string _managedPath;
	private string _fullPath;
	private int _refCnt = 0;
	private bool _processing = false;
	private Queue<Request> _queue = new Queue<Request>();

	public Resource(string baseDir, string resourceManagedPath) {
		_managedPath = resourceManagedPath;
		_fullPath = baseDir + _managedPath;
	}

	public string managedPath { get { return _managedPath; } }
	public string fullPath { get { return _fullPath; } }

	/// <summary>
	/// Negative values are clamped to zero.
	/// </summary>
	public int refCnt { get { return _refCnt; } set { _refCnt = value; if (_refCnt < 0) { _refCnt = 0; } } }

	public bool hasReq { get { return _queue.Count > 0; } }
	
	public virtual bool isInit { get { return _state == STATE.NONE; } }
	/// <summary>
	/// True on failure as well, so callers must also check isFailed.
	/// </summary>
	public virtual bool isLoaded { get { return _state == STATE.LOADED || _state == STATE.FAILED; } }
	public virtual bool isFailed { get { return _state == STATE.FAILED; } }
	
	public virtual float progress { 
		get {
			if (_state == STATE.LOADED) {
				return 1.0f;
			}

			return _progress;
		}
	}
	
	public void forceUnloadAsset() {
		unload(false);
	}

	public void request(Request r) {
		_queue.Enqueue(r);
	}
	
	public IEnumerator calc() {
		while (_processing || _queue.Count <= 0) {
			yield return null;
		}
		_processing = true;
		
		IEnumerator itr = null;
		Request req = _queue.Peek();
		Request.TYPE t = req.type;

		if (t == Request.TYPE.UNLOAD_LOOSE) {
			// An unload runs only as the last queued request, e.g. with UNLOAD_ALL then LOAD
			// queued, the unload is skipped and the load follows.
			if (_queue.Count <= 1) {
				unload(false);
			}
		} else if (t == Request.TYPE.UNLOAD_ALL) {
			if (_queue.Count <= 1) {
				unload(true);
			}
		} else if (_state != STATE.LOADED) {
			if (t == Request.TYPE.LOAD) {
				itr = load();
			}
			
			if (itr != null) {
				while (itr.MoveNext()) {
					yield return itr.Current;
				}
			}
		}

		// Dequeuing after the work keeps hasReq true and other calc runs waiting until this one
		// ends.
		_queue.Dequeue();

		_processing = false;
	}

	public bool containsAsset(string assetName) {
		if (_asset == null) {
			return false;
		}

		return _asset.Contains(assetName);
	}


	public T getAsset<T>(string assetName) where T : UnityEngine.Object {
		if (_asset == null) {
			return null;
		}
		
		if (!_asset.Contains(assetName)) {
			return null;
		}

		return _asset.LoadAsset<T>(assetName);
	}

	public string[] getAllAssetNames(){
		if (_asset == null) {
			return null;
		}
		
		return _asset.GetAllAssetNames();
	}

	protected virtual IEnumerator load() {
		if (_state == STATE.LOADED) {
			yield break;	
		}
		
		if (string.IsNullOrEmpty(_fullPath)) {
			_state = STATE.FAILED;
			yield break;
		}
		
		_progress = 0.0f;
		
		var www = new WWW("file://" + _fullPath);
		while (!www.isDone) {
			// Download fills 0 to 0.5 and asset loading 0.5 to 1, e.g. 40% downloaded gives 0.2.
			_progress = www.progress * 0.5f;
			yield return null;
		}

		// An error is only logged; a bad result shows up as a null bundle below.
		if( !string.IsNullOrEmpty(www.error) ){
			Debug.Log( www.error );
		}

		byte[] data = www.bytes;
		data = CryptoUtility.Crypto(_fullPath, data, false);

		_progress = 0.5f;
		
		_asset = AssetBundle.LoadFromMemory(data);

		if (_asset == null) {
			_state = STATE.FAILED;
			yield break;
		}

		// Scene bundles are marked loaded without loading assets, leaving _objs unset.
		if(_asset.isStreamedSceneAssetBundle){
			// if is scene bundle
			_progress = 1.0f;

			_state = STATE.LOADED;
			yield break;
		}
		
		AssetBundleRequest loadReq = _asset.LoadAllAssetsAsync();
		while(!loadReq.isDone){
			_progress = 0.5f + loadReq.progress * 0.5f;
			yield return null;
		}
		_progress = 1.0f;
		
		_objs = loadReq.allAssets;
		_state = STATE.LOADED;
	}
	
	protected virtual void unload(bool unloadAllLoadedObjs) {
		if (_objs != null) {
			_objs = null;
		}

		if (_asset != null) {
			_asset.Unload (unloadAllLoadedObjs);
			_asset = null;
		}

		// Back to NONE so isInit holds again and a later LOAD reloads the file.
		_state = STATE.NONE;
	}
}
