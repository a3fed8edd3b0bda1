using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using library.sys;

namespace library.io {
public class AssetLoader {

	// == ENUMS ==

	public enum RequestType {
		MANIFEST,		// request asset manifest
		BUNDLE,			// request asset bundle
		TEXTURE,		// request texture
		AUDIO,			// request audio clip
		BYTES			// request raw binary
	}
	private enum RequestState {
		INIT,			// just initialised
		QUEUED,			// request in queue to be processed
		WORKING,		// request being processed on ramp time
		COMPLETED,		// request processed
		ERROR			// error loading request
	}

	// == PRIVATE CLASSES ==

	private class AssetRequest
	{
		public RequestType type;	 // request type
		public RequestState state; // request state
		public string sourceName;	 // url by type
		public string destName;		 // name to register asset as by type
		public string destBundle;  // name to register what bundle the asset belongs to
		public WWW loader;         // instance for doing url call
        public int triesLeft =  MAX_RETRIES;
        private float maxFraction;

		private float calculateFraction() {
			switch (state) {
			case RequestState.INIT :
			case RequestState.QUEUED :
				return 0f;
			case RequestState.WORKING :
				return loader.progress;
			case RequestState.COMPLETED :
				return 1f;
			case RequestState.ERROR :
				return 0f;
			default :
				return 0f;
			}
		}

		public float fractionComplete() {
            float fraction =  calculateFraction();
            if(fraction < 0f) {
                fraction = 0f;
            }
            if(fraction > 1f) {
                fraction = 1f;
            }
            if(fraction > maxFraction) {
                maxFraction = fraction;
                return fraction;
            } else {
                return maxFraction;
            }
        }
	}

	// == CONSTANTS ==
    protected const int MAX_RETRIES = 8;
    protected const float MIN_RETRY_DELAY = 0.25f;
    protected const float MAX_RETRY_DELAY = 15f;

	// == DATA ==
	private Assets assets;										// asset handler
	private MonoBehaviour surrogate;					// for coroutine management

	private AssetBundleManifest manifest;
	private IList<AssetRequest> requests;     // all requests list
	private IList<AssetRequest> queue;        // requests waiting in queue
	private IList<AssetRequest> working;        // request in a worker
	private IList<AssetRequest> completed;    // completed requests
	private int _maxWorkers = 8;						// maximum to run in "parallel", Unity does not do proper threading for coroutines
	private bool error;                       // loading error state
	private string bundleContentPath = string.Empty;  // streaming assets bundle root path


	// == CODE ==
	public AssetLoader(MonoBehaviour surrogate)
	{
		assets = Assets.getInstance();
		this.surrogate = surrogate;
		queue = new List<AssetRequest>();
		working = new List<AssetRequest>();
		completed = new List<AssetRequest>();
		requests = new List<AssetRequest>();
	}

	public int MaxWorkers {
		get {
			return ( manifest == null ) ? 1 : _maxWorkers ;
		}
		set {
            if(value > 0) {
			    _maxWorkers = value;
            }
		}
	}

	public float PercentComplete {
		get {
			return calcPercentComplete();
		}
	}

	public bool Working {
		get {
			if(hasError) return false;
			if( queue.Count > 0 || working.Count > 0 ) return true;
			for( int i = 0 ; i < requests.Count ; i++) {
				var req = requests[i];
				if( req.state == RequestState.QUEUED ) return true;
				if( req.state == RequestState.WORKING ) return true;
			}
			return false;
		}
	}

	public bool hasError {
		get {
			return error;
		}
	}

	public string BundleContentPath {
		set {
			bundleContentPath = value;
		}
	}

	public static string getBundleFolder () {
		switch ( Application.platform ) {
		case RuntimePlatform.Android :
			return "Android";
		case RuntimePlatform.IPhonePlayer :
			return "iOS";
		case RuntimePlatform.WindowsPlayer :
			return "Windows";
		case RuntimePlatform.LinuxPlayer :
			return "Linux";
		case RuntimePlatform.OSXPlayer :
			return "OSX";
		case RuntimePlatform.WebGLPlayer :
			return "WebGL";
		default :
			throw new Exception("Unsupported runtime platform " + Application.platform);
		}
	}

	public void queueManifest() {
		Debug.Log("Queueing asset manifest");
		var request = new AssetRequest();
		request.type = RequestType.MANIFEST;
        request.sourceName = getBundleFolder();  // server file for source of request
        request.destName = "manifest"; // destination to use for register
		queueRequest(request);
	}

	public void queueBundle(string name) {
		Debug.Log("Queueing asset bundle " + name);

		var request = new AssetRequest();
		request.type = RequestType.BUNDLE;
		request.sourceName = name;
		request.destName = name;
		queueRequest(request);

	}

	public void queueUrl( string url, string name, RequestType type, string bundle = "external" ) {
		Debug.Log("Queueing url " + url + " as " + name);
		var request = new AssetRequest();
		request.type = type;
		request.sourceName = url;
		request.destName = name;
		request.destBundle = bundle;
		queueRequest(request);
	}

	public void Update() {
		// if stuff is in queue then create a worker
        if( queue.Count > 0 && working.Count < MaxWorkers){ // only create worker for items, up to ramp amount
        	var request = queue[0];
        // use surrogate to start couroutine to process queue
        surrogate.StartCoroutine( loadItem(request) );
        }
	}

	private void queueRequest(AssetRequest req) {
		req.state = RequestState.QUEUED;
		queue.Add( req );
		if( !requests.Contains(req) ) requests.Add( req );
	}

	private IEnumerator loadItem (AssetRequest req) {
		if(req.state != RequestState.QUEUED) throw new Exception("Request state must be " + RequestState.QUEUED);
		queue.Remove(req);
		working.Add(req);
		req.state = RequestState.WORKING;

		switch( req.type ) {
		// Asset Bundle management types like audio, ui, sprite etc
		case RequestType.MANIFEST :
			req.loader = getBundleWWW( req.sourceName, false );
			yield return req.loader;
			if ( req.loader.error != null ) {
				Debug.LogError(req.loader.error);
				req.state = RequestState.ERROR;
			} else {
				var bundle = req.loader.assetBundle;
                manifest = bundle.LoadAsset<AssetBundleManifest>("assetbundlemanifest");
				loadManifestBundles(manifest);
			}
			break;
		case RequestType.BUNDLE :
			req.loader = getBundleWWW( req.sourceName );
			yield return req.loader;
            if ( req.loader.assetBundle == null ) {
                Debug.LogError("Missing Data");
                req.state = RequestState.ERROR;
            } else if ( req.loader.error != null ) {
				Debug.LogError(req.loader.error);
				req.state = RequestState.ERROR;
			} else {
				var bundle = req.loader.assetBundle;
				switch( req.sourceName ) {
				case "audio" :
					assets.loadBundleAudioClip(bundle);
					break;
				case "particles" :
					assets.loadBundleParticles(bundle);
					break;
				case "sprites" :
					assets.loadBundleSpriteSheet(bundle);
					break;
				case "anim" :
				case "UI" :
				case "ui" :
					assets.loadBundlePrefabs(bundle);
					break;
				case "units" :
					assets.loadBundleSpineAssets(bundle);
					break;
				default :
					// not a default bundle - load sprites if possible
                    if(req.sourceName.Contains("buildings")) {
					    assets.loadBundleSpriteSheet(bundle);
                    }
					break;
				}
				assets.registerBundle( bundle, req.destName );
			}
			break;
		case RequestType.TEXTURE :
		case RequestType.AUDIO :
		case RequestType.BYTES :
			// request a asset via web or file
			req.loader = getAssetWWW(req.sourceName);
			yield return req.loader;
            if ( req.loader.error != null ) {
				Debug.LogWarning(req.loader.error);
				req.state = RequestState.ERROR;
			} else {
				// register the asset with the right type
				if( req.type == RequestType.TEXTURE ) {
					assets.registerExternal(req.destName, req.loader.texture);
				} else 	if( req.type == RequestType.AUDIO ) {
					assets.registerExternal(req.destName, req.loader.audioClip);
				} else 	if( req.type == RequestType.BYTES ) {
					assets.registerExternal(req.destName, req.loader.bytes);
				}
			}
			break;
		}
        req.loader.Dispose();
        working.Remove(req);
        if( req.state == RequestState.ERROR) {
            req.triesLeft--;
            if(req.triesLeft == 0) {
                error = true;
                Debug.Log("Error loading asset!");
            } else {
                int attempt = MAX_RETRIES - req.triesLeft;
                float delay = getRetryDelaySeconds(MIN_RETRY_DELAY, MAX_RETRY_DELAY, attempt);
                Debug.Log("Delaying retry for "+delay+" seconds attempt : " + attempt);
                req.state = RequestState.QUEUED;
                yield return new WaitForSeconds(delay);
                queueRequest(req);
            }
        } else {
		    req.state = RequestState.COMPLETED;
		    completed.Add(req);
        }
    }


    // Manifest

    private void loadManifestBundles(AssetBundleManifest manifest)
    {
        string[] bundlesInManifest = manifest.GetAllAssetBundles();
        // queue all processed items
        List<string> queuedBundles = new List<string>();
        for (var i = 0; i < bundlesInManifest.Length; i++)
        {
            string bundleName = bundlesInManifest[i];
            string[] dependencies = manifest.GetAllDependencies(bundleName);
            // process the dependency of bundle first
            if (dependencies.Length > 0)
            {
                for(var j = 0; j < dependencies.Length; j++)
                {
                    string d = dependencies[j];
                    if(!queuedBundles.Contains(d)) {
                        queuedBundles.Add(d);
                    }
                }
            }
        }
        // we need to process in reverse order
        queuedBundles.Reverse();
        for(int i = 0; i < queuedBundles.Count; i++) {
            string name = queuedBundles[i];
            queueBundle(name);
        }

        // finally process the bundles that are not a dependency of other bundles
        for (var i = 0; i < bundlesInManifest.Length; i++)
        {
            string bundleName = bundlesInManifest[i];
            if (!queuedBundles.Contains(bundleName))
            {
                queueBundle(bundleName);
            }
        }
    }

    /**
    * @method getRetryDelaySeconds
    * @description Basic ramp algorythm so returns val not "lerp"
    * @param [min : float] lowest value required
    * @param [max : float] higest value required
    * @param [attempt : int] retry attempt used as the exponent
    */
    private static float getRetryDelaySeconds( float min, float max, int attempt) {
        // do exponential retry and jitter - AWS Blog
        float exponential = (float) Math.Min( max, min * Math.Pow(2, attempt) );
        float delta = ( exponential / 2f ) + UnityEngine.Random.Range( 0f, exponential / 2f );
        return delta;
    }

	private WWW getAssetWWW(string url) {
		WWW www = new WWW(url);
		Debug.Log("Load Asset: " + url );
		return www;
	}

	private WWW getBundleWWW(string bundle, bool cache = true) {
		string url = getStreamingAssetRootPath() + "/" + bundle;
		WWW req = null;
        if(cache) {
		    if(manifest != null) {
                //https://docs.unity3d.com/530/Documentation/ScriptReference/WWW.LoadFromCacheOrDownload.html
                //https://docs.unity3d.com/530/Documentation/ScriptReference/AssetBundleManifest.GetAssetBundleHash.html
                Hash128 hash = manifest.GetAssetBundleHash(bundle);
                req = WWW.LoadFromCacheOrDownload(url, hash, 0);
            } else {
			//The first uint parameter of LoadFromCacheOrDownload is the version number of the asset bundle to load. If the version number is higher than the version number of the currently cached asset bundle, The new asset bundle will be downloaded and replace the old one in the cache.
			//The second uint parameter is a CRC checksum. If the CRC checksum does not match the checksum of the data being loaded, an error will be reported. (Checksum checking only works with LZMA compressed asset bundles, it will be ignored for bundles using other compression schemes.) If you do not wish to perform CRC checking a value of 0 should be passed as the second uint parameter.
			//The disk cache used by WWW.LoadFromCacheOrDownload is shared by the whole application. The LRU cache currently holds around 50MB of downloaded content. You cannot clear the cache on demand, but it will be cleared automatically if new content is downloaded and the cache is full.
			req = WWW.LoadFromCacheOrDownload(url, 0);
            }
        } else {
            req = new WWW(url);
        }
		Debug.Log("Load Bundle: " + url);
		return req;
	}

	private string getStreamingAssetRootPath() {
		string url = null;
		Debug.Log("bundleContentPath: " + bundleContentPath);
		url = bundleContentPath;
		return url;
	}

	private float calcPercentComplete() {
		int total = requests.Count;
		if(total == 0) return 0f;
		float fraction = 0f;
		for(int i = 0 ; i < requests.Count ; i++) {
			fraction = fraction + requests[i].fractionComplete();
		}
		return ( fraction / total ) * 100f;
	}

}
}
