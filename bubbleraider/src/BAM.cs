// BAM - (BR Asset Manager)
//
// Asset Loading system for BR.  Loads images, prefabs and level description data from
// asset bundles during run-time.
//
// To load an asset bundle you need to load the manifest file first.  This contains information about
// all the bundles, the names and the associated hash files.  Previously cached items will not be
// required to be downloaded again.

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using library.data;

/// <summary>
/// Singleton component that fetches a version file, a manifest and then asset bundles from a remote
/// root, and keeps level, zone and world-map assets taken from them. Requests go from queue to
/// working and then to completed, or back to queue after a retry delay. Update starts the head of
/// queue each frame. The version, relic and level/zone requests are started with StartCoroutine
/// directly. Results land in the loaded* fields and in PlayerPrefs, keyed by bundle name.
/// </summary>
public class BAM : MonoBehaviour
{
    /// <summary>
    /// Selects the branch of loadItem that handles a request. TEXTFILE and JSONFILE are fetched
    /// without the bundle cache. MANIFEST, BUNDLE, LEVEL and ZONE go through
    /// LoadFromCacheOrDownload.
    /// </summary>
    public enum RequestType
    {
        MANIFEST,
        BUNDLE,
        LEVEL,
        TEXTFILE,
        ZONE,
        JSONFILE
    }

    public delegate void OnComplete(bool downloaded, String message);

    #region properties
    /// <summary>
    /// Each new AssetRequest starts with this many tries. MIN and MAX_RETRY_DELAY bound the backoff
    /// computed in getRetryDelaySeconds.
    /// </summary>
    protected const int MAX_RETRIES = 5;
    protected const float MIN_RETRY_DELAY = 0.25f;
    protected const float MAX_RETRY_DELAY = 15f;
    /// <summary>
    /// Update starts a queued request only while working holds fewer than this many entries.
    /// Requests started directly with StartCoroutine skip this check, but they still sit in working
    /// while they run and so hold back Update.
    /// </summary>
    protected const int MAX_WORKERS = 1;  // 1 concurrent download!
    /// <summary>
    /// Set only by the Instance getter on first access.
    /// </summary>
    protected static BAM _instance;
    protected bool isOnline = false;

    /// <summary>
    /// Root that every request path is appended to, in getURLForAssetBundle; Awake builds it from
    /// the build timestamp.
    /// </summary>
    protected String bundleContentPath = String.Empty;
    /// <summary>
    /// Null until a MANIFEST request succeeds. While it is null, getBundleWWW keys the cache by
    /// assetVersion instead of by bundle hash.
    /// </summary>
    private AssetBundleManifest manifest;

    /// <summary>
    /// requests records every request that has been queued, once per object, so retries don't
    /// duplicate it. queue holds pending requests, working the running ones, completed the ones
    /// that finished without ERROR.
    /// </summary>
    private List<AssetRequest> requests;
    private List<AssetRequest> queue;
    private List<AssetRequest> working;
    private List<AssetRequest> completed;

    private bool error = false;

    protected bubbleraider.WorldController worldControl;

    /// <summary>
    /// Manifest bundle names sorted by numeric prefix. allBundleIndex is where checkIfBundlesNeeded
    /// resumes, and it moves past every bundle it inspects.
    /// </summary>
    protected List<String> allBundles;
    protected int allBundleIndex;
    /// <summary>
    /// Taken from the remote version file when online, otherwise from PlayerPrefs "assetVersion";
    /// defaults to 0 when neither is present.
    /// </summary>
    protected int assetVersion;
    /// <summary>
    /// Number of previously downloaded bundles queued by loadDownloadedBundles that have not yet
    /// loaded; each successful BUNDLE load lowers it, stopping at zero.
    /// </summary>
    protected int waitingForLoad;
    /// <summary>
    /// Seconds spent at the same loading percentage, and the last percentage returned, used by
    /// getLoadingScreenInfo to keep the shown number creeping forward.
    /// </summary>
    protected float timerFudge;
    protected float previousAmount;

    /// <summary>
    /// World-map prefabs keyed by "worldmap_background_" plus area id; a bundle reloaded for the
    /// same area replaces its entry.
    /// </summary>
    protected Dictionary<String, GameObject> mapPrefabs;
    protected List<GameObject> loadedMapPrefabs;

    protected Sprite scrollBar;
    private GameObject bottomObj;
    private GameObject topObj;
    private GameObject backgroundsContaner;
    private GameObject uiBackground;
    /// <summary>
    /// World-space scroll limits written by ResizeSpriteToScreen from the bottom and top map
    /// sprites.
    /// </summary>
    public float LOWER_LIMIT;
    public float UPPER_LIMIT;

    protected MapHandle mapHandler;

    /// <summary>
    /// Cleared when queueLevel starts a new level and set once the LEVEL branch has assigned its
    /// assets, so a poller of IsLevelDataLoaded sees true only after the data is in place.
    /// </summary>
    protected bool levelDataLoaded;

    protected LevelData loadedLevelData;
    protected Sprite loadedLevelBackground;
    protected Sprite[] loadedLevelBubbles;
    protected Sprite[] loadedLevelContainers;
    protected Sprite[] loadedZoneIcons;
    protected ZoneData loadedZoneData;
    /// <summary>
    /// Read by the LEVEL branch when the bundle arrives, so it names the asset "level_" plus this
    /// number.
    /// </summary>
    protected int requestedLevel;
    protected int requestedZone;
    /// <summary>
    /// Icon asset name the ZONE branch extracts. queueZoneIcons also compares against it to avoid
    /// queueing the same icon group twice.
    /// </summary>
    protected String loadedZonesIconString;

    protected Dictionary<String, object> DAILY_BONUS_DATA;
    #endregion

    #region singleton_stuff
    /// <summary>
    /// Creates the request lists and prefab map when the component is added, so queueRequest and
    /// Update can use them from the first frame.
    /// </summary>
    protected BAM()
    {
        queue = new List<AssetRequest>();
        working = new List<AssetRequest>();
        completed = new List<AssetRequest>();
        requests = new List<AssetRequest>();
        mapPrefabs = new Dictionary<string, GameObject>();
    }

    /// <summary>
    /// Creates a GameObject with this component on first access. DontDestroyOnLoad keeps downloads
    /// and loaded assets alive across scene changes. AddComponent runs Awake at once, so the first
    /// access also starts the startup requests.
    /// </summary>
    public static BAM Instance
    {
        get
        {
            if(_instance == null)
            {
                GameObject go = new GameObject ("BAM - (BR Asset Manager)");
                UnityEngine.Object.DontDestroyOnLoad(go);
                _instance = go.AddComponent<BAM>();
            }
            return _instance;
        }
    }
    #endregion

    public int MAX_ZONE = 29;

    #region default_behaviours
    /// <summary>
    /// Startup order matters. When online, the version file and relic JSON are fetched, and the
    /// TEXTFILE branch queues the manifest afterwards, so the manifest request sees the downloaded
    /// version. When offline, the stored version is read and the manifest is queued immediately.
    /// </summary>
    private void Awake()
    {
        if(null == scrollBar)
        {
            // Loaded once from Resources; setupMapPrefabs places it at the top of the world map.
            scrollBar = UnityEngine.Resources.Load<Sprite>("Textures/worldmap/scroll_bottom_v2");
        }

        string timestamp;
        timestamp = SystemParameters.getBuildInfo("timestamp");
        bundleContentPath = buildBundlePath (timestamp);

        Debug.Log("BundleContentPath : " + bundleContentPath);

        // Online
        if (SystemParameters.isOnline ())
        {
            checkAssetVersion ();
            checkRelicDBData ();
        }
        // Offline
        else
        {
            // I am offline :(
            if (PlayerPrefs.HasKey ("assetVersion"))
            {
                assetVersion = PlayerPrefs.GetInt ("assetVersion", 0);
            }
            Debug.Log ("Asset Version Number: " + assetVersion);

            queueManifest ();
        }
    }

    /// <summary>
    /// May still hold the stored or zero value until the version file has been parsed.
    /// </summary>
    public int getLatestAssetVersion()
    {
        return assetVersion;
    }

    /// <summary>
    /// The TEXTFILE branch requests destName, not sourceName, so the URL is the content root plus
    /// "/assetVersion.txt" with no platform folder.
    /// </summary>
    protected void checkAssetVersion()
    {
        AssetRequest req = new AssetRequest();

        req.type = RequestType.TEXTFILE;
        req.sourceName = getBundleFolder ();
        req.destName = "" + "assetVersion.txt"; //filename which should be in the cdn

        StartCoroutine(loadItem(req));
    }

    /// <summary>
    /// The JSONFILE branch stores the relic values in PlayerPrefs and the daily bonus table in
    /// DAILY_BONUS_DATA; a failed fetch only logs a warning.
    /// </summary>
    protected void checkRelicDBData()
    {
        AssetRequest req = new AssetRequest();

        req.type = RequestType.JSONFILE;
        req.sourceName = getBundleFolder ();
        req.destName = "" + "relic_db_values.json"; //filename which should be in the cdn

        StartCoroutine(loadItem(req));
    }

    /// <summary>
    /// Rebuilds allBundles from the current manifest, sorted by the integer before the first '-'. A
    /// name without a numeric prefix makes int.Parse throw. allBundleIndex is left as it was.
    /// </summary>
    protected void createBundleList()
    {
        if(null == manifest)
        {
            Debug.Log("Missing Manifest?!");
            return;
        }

        var allAssetBundles = manifest.GetAllAssetBundles();

        allBundles = new List<String> (allAssetBundles);
        // 3920-3999-assetbundle
        Comparison<string> sortFunc = delegate (string a, string b) {
            // Numeric rather than string order: "3920-3999-assetbundle" gets key 3920 and
            // "10000-…" gets 10000, so 10000 sorts after 3920, where a string compare would put it
            // first.
            return int.Parse (a.Split ('-') [0]).CompareTo (int.Parse (b.Split ('-') [0]));
        };

        allBundles.Sort (sortFunc);

        Debug.Log ("Manifest Contains: ");
        for (int i = 0; i < allBundles.Count; ++i)
        {
            String bundle = allBundles [i];
            Debug.Log ("# : " + bundle);
        }
    }

    /// <summary>
    /// Also true before loadDownloadedBundles has queued anything, since the counter starts at
    /// zero.
    /// </summary>
    public bool AllDownloadedAssetsReady {
        get {
            return waitingForLoad == 0;
        }
    }

    /// <summary>
    /// Reloads bundles that were downloaded before. PlayerPrefs holds the version each bundle was
    /// last loaded with, under the bundle's name. That version is passed on so the matching cache
    /// entry is used. Bundles never loaded have -1 and are skipped. Each call resets the counter
    /// and queues them all again.
    /// </summary>
    public void loadDownloadedBundles()
    {

        Debug.Log ("Manifest Contains: ");

        waitingForLoad = 0;

        // no bundle to load
        if(null == allBundles)
        {
            return;
        }

        for (int i = 0; i < allBundles.Count; ++i)
        {
            String bundle = allBundles [i];
            Debug.Log ("# : " + bundle);

            int versionNumber = PlayerPrefs.GetInt (bundle, -1);

            if (versionNumber >= 0)
            {
                queueBundleRequest (bundle, versionNumber);
                waitingForLoad++;
            }
        }
    }

    /// <summary>
    /// Queues at most one bundle per call: the first bundle from allBundleIndex whose stored
    /// version differs from assetVersion. Example: stored versions [5,5,-1], assetVersion 5, index
    /// 0. Bundles 0 and 1 match, bundle 2 has -1, is queued, and the index ends at 3. The next call
    /// finds 3 not greater than 3 and reports all downloaded.
    /// </summary>
    public void checkIfBundlesNeeded()
    {
        if (null == allBundles)
        {
            Debug.Log ("No Bundles to download");
            return;
        }

        if (!SystemParameters.isOnline ())
        {
            Debug.Log ("Not Online Cannot Download.");
            return;
        }
        else 
        {
            Debug.Log ("## Checking if Bundles are needed: ManifestBundleCount: " + allBundles.Count + "\n AllBundleIndex: " + allBundleIndex);
        }

        if (allBundles.Count > allBundleIndex)
        {
            // Find the next asset bundle to download
            for (int i = allBundleIndex; i < allBundles.Count; ++i)
            {
                String bundleName = allBundles [i];

                int versionNumber = PlayerPrefs.GetInt(bundleName, -1);

                Debug.Log ("## BundleName:" + bundleName + "\n BundleVersion: " + versionNumber + "\n AssetVersion" + assetVersion + "\nAllBundleIndex: " + allBundleIndex);

                // The index is advanced before the version test, so the bundle being queued is
                // also passed, and a later call won't queue it again.
                allBundleIndex++;
                if (versionNumber != assetVersion)
                {
                    Debug.Log ("## Downloading : " + bundleName);

                    queueBundleRequest (bundleName);
                    break;
                }
                // keep looking...
            }
        }
        else 
        {
            Debug.Log ("All Bundles downloaded: " + (allBundleIndex-1));
        }
    }


    /// <summary>
    /// The MANIFEST branch loads sourceName, the platform folder name, so the URL is the root plus
    /// e.g. "/Android". destName is not read there.
    /// </summary>
    public void queueManifest()
    {
        Debug.Log ("Queueing asset manifest");
        AssetRequest req = new AssetRequest();

        req.type = RequestType.MANIFEST;
        req.sourceName = getBundleFolder ();
        req.destName = "" + "manifest"; //filename which should be in the cdn

        queueRequest(req);
    }

    /// <summary>
    /// A bundleVersion of -1 makes the BUNDLE branch fall back to assetVersion both for the cache
    /// key and for the version stored after the load.
    /// </summary>
    public void queueBundleRequest(String bundleName, int bundleVersion = -1)
    {
        // queue Bundle Request
        AssetRequest req = new AssetRequest();

        req.type = RequestType.BUNDLE;
        req.sourceName = bundleName;
        req.destName = "" + bundleName; //filename which should be in the cdn
        req.bundleVersion = bundleVersion;

        queueRequest(req);
    }

    /// <summary>
    /// Starts at most one request per frame. loadItem moves the request from queue to working
    /// before its first yield, so the same request isn't started twice in one frame.
    /// </summary>
    public void Update()
    {
        if ( queue.Count > 0 && working.Count < BAM.MAX_WORKERS)
        {
            // just grab the first one and run with it.
            AssetRequest req = queue[0];
            StartCoroutine(loadItem(req));
        }
    }

    /// <summary>
    /// Also used to requeue a failed request after its delay. The Contains check keeps the same
    /// object from appearing twice in requests.
    /// </summary>
    private void queueRequest(AssetRequest req)
    {
        req.state = RequestState.QUEUED;
        queue.Add(req);
        if(requests.Contains(req) == false)
        {
            requests.Add(req);
        }
    }

    /// <summary>
    /// Runs one request. After the type branch, a request marked ERROR is retried with backoff,
    /// otherwise it goes to completed. Only the MANIFEST, BUNDLE and LEVEL branches set ERROR. A
    /// failed TEXTFILE, JSONFILE or ZONE request is only logged, marked COMPLETED and never
    /// retried.
    /// </summary>
    private IEnumerator loadItem(AssetRequest req)
    {
        queue.Remove(req);
        working.Add(req);
        req.state = RequestState.WORKING;

        switch(req.type)
        {
            case RequestType.MANIFEST:
            {
                                    
                req.loader = getBundleWWW(req.sourceName);
                yield return req.loader;

                if(req.loader.error != null)
                {
                    Debug.Log(req.loader.error);
                    req.state = RequestState.ERROR;
                }
                else if (null == req.loader.assetBundle)
                {
                    Debug.LogError ("Missing Data");
                    req.state = RequestState.ERROR;
                }
                else
                {
                    AssetBundle bundle = req.loader.assetBundle;

                    // A second manifest replaces the first only if it lists more bundles; with
                    // equal or fewer entries the existing list stays.
                    if (null != manifest) {
                        AssetBundleManifest newManifest = bundle.LoadAsset<AssetBundleManifest>("assetbundlemanifest");

                        Debug.Log ("Check Manifest Size: " + manifest.GetAllAssetBundles().Length);


                        if (newManifest.GetAllAssetBundles().Length > manifest.GetAllAssetBundles().Length) {
                            // if more items is the manifest get this one.
                            manifest = newManifest;
                            createBundleList ();
                        }
                    } else {

                        // otherwise pickup the first manifest
                        manifest = bundle.LoadAsset<AssetBundleManifest>("assetbundlemanifest");
                        createBundleList();
                    }
                    // Unload(false) frees the bundle but keeps the manifest object already loaded
                    // from it.
                    bundle.Unload(false);

                }
                req.loader.Dispose ();
                break;
            }

            case RequestType.BUNDLE:
            {
                                        
                // A positive version comes from loadDownloadedBundles. Otherwise the current
                // assetVersion is used, matching the value later written to PlayerPrefs for this
                // bundle.
                if (req.bundleVersion >= 0) 
                {
                    req.loader = getBundleWWW(req.sourceName, true, req.bundleVersion);
                } 
                else 
                {
                    req.loader = getBundleWWW(req.sourceName, true, assetVersion);
                }
                yield return req.loader;

                if (null == req.loader.assetBundle) {
                    Debug.LogError ("Missing Data");
                    req.state = RequestState.ERROR;
                } else if(req.loader.error != null)
                {
                    Debug.LogError(req.loader.error);
                    req.state = RequestState.ERROR;
                } else {
                    AssetBundle bundle = req.loader.assetBundle;

                    String[] assets = bundle.GetAllAssetNames ();
                    AreaData aData = null;
                    // The first asset whose name contains "area_" is loaded as the area
                    // description; its areaId and zones drive the prefab name and MAX_ZONE below.
                    for (int i = 0; i < assets.Length; i++) {

                        String assetName = assets [i];
                        if (assetName.Contains ("area_")) {
                            AssetBundleRequest assBunReq = bundle.LoadAssetAsync<AreaData> (assetName);
                            yield return assBunReq;
                            aData = (AreaData)assBunReq.asset;

                            break;
                        }
                    }

                    // For example, areaId 3 gives "worldmap_background_3".
                    String worldMapPrefab = "worldmap_background_" + aData.areaId + "";

                    if (bundle.Contains (worldMapPrefab)) 
                    {
                        AssetBundleRequest assBunReq = bundle.LoadAssetAsync<GameObject> (worldMapPrefab);
                        yield return assBunReq;
                        GameObject map = (GameObject)assBunReq.asset;

                        if (mapPrefabs.ContainsKey (worldMapPrefab)) 
                        {
                            mapPrefabs [worldMapPrefab] = map;
                        } else 
                        {
                            mapPrefabs.Add (worldMapPrefab, map);
                        }
                    }

                    // count the zones in the loaded bundle.
                    int lastZoneInArea = aData.zones[aData.zones.Count-1];
                    // Only raises the limit: if the area's zone list ends at 45, MAX_ZONE goes
                    // from 29 to 45; a list ending at 20 leaves it.
                    if (lastZoneInArea > MAX_ZONE) {
                        MAX_ZONE = lastZoneInArea;
                    }

                    Debug.Log ("Download Complete: " + req.sourceName);
                    // Records the version that was loaded, so checkIfBundlesNeeded still fetches
                    // a newer one.
                    PlayerPrefs.SetInt (req.sourceName, req.bundleVersion >= 0 ? req.bundleVersion : assetVersion);
                    // Floors at zero, so loads started by checkIfBundlesNeeded don't drive the
                    // count negative.
                    if (waitingForLoad > 0)
                        waitingForLoad--;


                    //unload it, any hanging dependencies?
                    bundle.Unload(false);
                }

                req.loader.Dispose ();
                break;
            }

            case RequestType.LEVEL:
            {
                                        
                // bundleVersion was set by queueLevel from PlayerPrefs, or assetVersion when the
                // bundle has no stored version.
                req.loader = getBundleWWW(req.sourceName, true, req.bundleVersion);
                yield return req.loader;

                if (null == req.loader.assetBundle) {
                    Debug.LogError ("Missing Data");
                    req.state = RequestState.ERROR;
                } else if(req.loader.error != null)
                {
                    Debug.LogError(req.loader.error);
                    req.state = RequestState.ERROR;
                } else {
                    AssetBundle bundle = req.loader.assetBundle;

                    // get the level.. we're looking for level_xxxx
                    loadedLevelData = bundle.LoadAsset<LevelData>("level_" + requestedLevel);

                    // Example with level 3945: zoneString "3900", areaString "3000", zoneNum 3900.
                    // The zone-data lookup below strips two more digits and asks for "zone_39".
                    // The level needs at least three digits or Remove throws.
                    String levelString = requestedLevel.ToString();
                    String zoneString = levelString.Remove (levelString.Length - 2, 2) + "00";
                    String areaString = levelString.Remove (levelString.Length - 3, 3) + "000";
                    int zoneNum = int.Parse(zoneString);


                    // get the containers
                    getLevelContainer(bundle, zoneNum, areaString);
             
                    // check if there is zone background
                    getLevelBackground(bundle, zoneNum, areaString);

                    // check if there is zone data
                    getZoneBundle(bundle, zoneString.Remove(zoneString.Length-2, 2));

                    // get the bubbles
                    getLevelBubbles(bundle, zoneNum, areaString);
               
                    // unload dependencies
                    bundle.Unload(false);

                    // Set only on success; a failed LEVEL request retries and leaves the flag
                    // false.
                    levelDataLoaded = true;
                }

                req.loader.Dispose ();
                break;
            }

            case RequestType.TEXTFILE:
            {

                // Plain uncached download; a body that isn't an integer leaves assetVersion and
                // the stored preference unchanged.
                req.loader = getBundleWWW(req.destName, false);
                yield return req.loader;

                if(req.loader.error != null)
                {
                    Debug.LogWarning(req.loader.error);
                } else {
                    String assetVersionText = req.loader.text;
                    int assetVersionInt;
                    if (int.TryParse (assetVersionText, out assetVersionInt)) {
                        PlayerPrefs.SetInt ("assetVersion", assetVersionInt);
                        this.assetVersion = assetVersionInt;
                    }
                    Debug.Log ("Asset Version Number: " + assetVersionText);
                }

                // make sure we move on.
                queueManifest();
                // queueManifest above runs on success and on error, so the manifest is fetched
                // even when the version file can't be reached.
                req.loader.Dispose ();

                break;
            }
            case RequestType.JSONFILE:
            {
                req.loader = getBundleWWW(req.destName, false);
                yield return req.loader;

                if(req.loader.error != null)
                {
                    Debug.LogWarning(req.loader.error);
                } else {

                    // The defaults 20, 40, 1 and 25 are the same as those of the RELIC_* getters,
                    // so a missing key gives the same value as never downloading.
                    JsonSerialiser jsonSerializer = new JsonSerialiser ();

                    // load the relic db file
                    Dictionary<string, object> relicdb_dict = jsonSerializer.deserialise(req.loader.text);
                    
                    if(null != relicdb_dict && relicdb_dict.ContainsKey("relic_values")) {
                        Debug.Log ("DOWNLOADED RELIC DATA SUCCESSFULLY");
                        Dictionary<string, object> relicData = (Dictionary<string, object>)relicdb_dict["relic_values"];
                        PlayerPrefs.SetInt("relic_exchange_life",  DicHelper.getInt(relicData, "relic_exchange_life", 20));
                        PlayerPrefs.SetInt("relic_exchange_banana", DicHelper.getInt(relicData, "relic_exchange_banana", 40));
                        PlayerPrefs.SetInt("relic_advert", DicHelper.getInt(relicData, "relic_advert", 1));
                        PlayerPrefs.SetInt("relic_zone", DicHelper.getInt(relicData, "relic_zone", 25));
                    }

                    if(null != relicdb_dict && relicdb_dict.ContainsKey("daily_bonus")) {
                        DAILY_BONUS_DATA = (Dictionary<string, object>)relicdb_dict["daily_bonus"];
                    }

                }

                req.loader.Dispose ();
                break;
            }
            case RequestType.ZONE:
            {                                        
                req.loader = getBundleWWW(req.destName, true, req.bundleVersion);
                yield return req.loader;

                if(req.loader.error != null)
                {
                    Debug.Log(req.loader.error);
                } else if (null == req.loader.assetBundle) {
                    Debug.LogError ("Missing Data");
                } else {
                    // The icon name is read when the bundle arrives, so a later queueZoneIcons
                    // call made while this one runs decides which icons are taken.
                    AssetBundle bundle = req.loader.assetBundle;

                    // get the zone icons
                    getZoneIcons(bundle, loadedZonesIconString);

                    // unload dependencies
                    bundle.Unload(false);
                }

                req.loader.Dispose ();
                break;
            }
        }

        // triesLeft starts at MAX_RETRIES. Failures 1 to 4 are retried with attempt 1 to 4, and
        // the fifth gives up: it sets error and leaves the request in no list but requests.
        working.Remove(req);
        if(req.state == RequestState.ERROR)
        {
            req.triesLeft--;
            if(req.triesLeft == 0)
            {
                error = true;
                Debug.Log("Error loading asset!");
                yield break;
            }

            int attempt = BAM.MAX_RETRIES - req.triesLeft;
            // For example, attempt 1 gives a ceiling of min(15, 0.25·2) = 0.5, so a delay of 0.25
            // to 0.5 seconds. Attempt 4 gives a ceiling of 4, so 2 to 4 seconds.
            float delay = getRetryDelaySeconds(BAM.MIN_RETRY_DELAY, BAM.MAX_RETRY_DELAY, attempt);
            Debug.Log ("Delaying retry for " + delay + " seconds attempt : " + attempt);
            req.state = RequestState.QUEUED;
            yield return new WaitForSeconds(delay);
            // The same object is requeued, so triesLeft carries over. A retried request that was
            // first started directly now waits for Update.
            queueRequest(req);
        }
        else
        {
            req.state = RequestState.COMPLETED;
            completed.Add(req);
        }
    }



    /// <summary>
    /// Returns 0 when nothing is waiting. Example: 10 bundles, 4 waiting. partOf100 = 0.1 and (11 −
    /// 4) / 0.1 = 70. timerFudge adds the seconds spent at the same percentage and resets when it
    /// changes, so a stalled load shows 70, 71, 72… rather than freezing.
    /// </summary>
    public int getLoadingScreenInfo()
    {
        int myFinal = 0;
        if (waitingForLoad > 0 && null != allBundles)
        {
            int target = allBundles.Count;
            float partOf100 = target / (float)100;
            float currentPercentage = (((target + 1) - waitingForLoad) / partOf100);

            timerFudge += Time.deltaTime;
            if (previousAmount != currentPercentage) {
                timerFudge = 0;
            }
            previousAmount = currentPercentage;

            myFinal = (int)(currentPercentage+timerFudge);
        }

        return myFinal;
    }

    /// <summary>
    /// Loads every sprite sliced from the named texture; if the bundle lacks it, the previous icons
    /// stay.
    /// </summary>
    protected void getZoneIcons(AssetBundle bundle, String zoneIconString)
    {
        if (bundle.Contains (zoneIconString)) {
            loadedZoneIcons = bundle.LoadAssetWithSubAssets<Sprite> (zoneIconString);
        }
    }

    /// <summary>
    /// Tries the zone, then the zone 100 lower, then the whole area. With zoneNum 3900 and areaNum
    /// "3000" it checks container_3900, container_3800 and container_3000. If none exist the
    /// previous containers stay.
    /// </summary>
    protected void getLevelContainer(AssetBundle bundle, int zoneNum, string areaNum)
    {
        if (bundle.Contains ("container_" + zoneNum)) {
            // these need to be loadAll as they are not preconfigured as individual sprites
            loadedLevelContainers = bundle.LoadAssetWithSubAssets<Sprite> ("container_" + zoneNum);
        } else if (bundle.Contains ("container_" + (zoneNum-100))) {
            loadedLevelContainers = bundle.LoadAssetWithSubAssets<Sprite> ("container_" + (zoneNum-100));
        } else if (bundle.Contains ("container_" + areaNum)) {
            loadedLevelContainers = bundle.LoadAssetWithSubAssets<Sprite> ("container_" + areaNum);
        }
    }

    /// <summary>
    /// Same fallback order as the containers, but loads a single sprite with LoadAsset.
    /// </summary>
    protected void getLevelBackground(AssetBundle bundle, int zoneNum, string areaNum) 
    {
        if (bundle.Contains ("background_" + zoneNum)) {
            loadedLevelBackground = bundle.LoadAsset<Sprite> ("background_" + zoneNum);
        } else if (bundle.Contains ("background_" + (zoneNum-100))) {
            // try and grab the lower zone :)
            loadedLevelBackground = bundle.LoadAsset<Sprite> ("background_" + (zoneNum - 100));
        } else if (bundle.Contains ("background_" + areaNum)) {
            // try and grab the area background if the zone aint there
            loadedLevelBackground = bundle.LoadAsset<Sprite> ("background_" + areaNum);
        }
    }

    /// <summary>
    /// Same three-step fallback as the containers; the previous bubbles stay when none match.
    /// </summary>
    protected void getLevelBubbles(AssetBundle bundle, int zoneNum, string areaNum) 
    {
        if (bundle.Contains ("sprites_bubbles_" + zoneNum)) {
            // these need to be loadAll as they are not preconfigured as individual sprites
            loadedLevelBubbles = bundle.LoadAssetWithSubAssets<Sprite> ("sprites_bubbles_" + zoneNum);
        } else if (bundle.Contains ("sprites_bubbles_" + (zoneNum-100))) {
            loadedLevelBubbles = bundle.LoadAssetWithSubAssets<Sprite> ("sprites_bubbles_" + (zoneNum-100));
        } else if (bundle.Contains ("sprites_bubbles_" + areaNum)) {
            loadedLevelBubbles = bundle.LoadAssetWithSubAssets<Sprite> ("sprites_bubbles_" + areaNum);
        }
    }

    /// <summary>
    /// Loads, e.g., "zone_39"; if absent, the previous zone data stays.
    /// </summary>
    protected void getZoneBundle(AssetBundle bundle, String zoneString)
    {
        if (bundle.Contains ("zone_" + zoneString)) {
            loadedZoneData = bundle.LoadAsset<ZoneData> ("zone_" + zoneString);
        }
    }
    #endregion

    #region utility methods

    private String getURLForAssetBundle(string bundle)
    {
        return getStreamingAssetRootPath() + "/" + bundle;
    }


    /// <summary>
    /// Chooses how a download is cached. With cache off it uses a plain request with nothing
    /// stored, as for the text and JSON files. With a manifest and a version equal to assetVersion
    /// it keys by the manifest hash, so changed content downloads again. Any other version is used
    /// as the cache key. Before a manifest exists, assetVersion is the key and bundleVersion is
    /// ignored.
    /// </summary>
    private WWW getBundleWWW(string bundle, bool cache = true, int bundleVersion = -1)
    {
        string assetPath = this.getURLForAssetBundle(bundle);
        WWW retVal = null;

        if (cache) {
            if (null != manifest) {

                Hash128 hash = manifest.GetAssetBundleHash(bundle);

                if (assetVersion == bundleVersion) {
                    retVal = WWW.LoadFromCacheOrDownload (assetPath, hash);
                } else {
                    retVal = WWW.LoadFromCacheOrDownload (assetPath, bundleVersion);
                }
            } else {
                retVal = WWW.LoadFromCacheOrDownload (assetPath, assetVersion);
            }
        } else {
            // just Download the damn thing and dump it straight into memory.
            retVal = new WWW(assetPath);
        }

        return retVal;
    }

    private String getStreamingAssetRootPath()
    {
        String retVal = null;

        retVal = bundleContentPath;
        return retVal;
    }

    /// <summary>
    /// Exponential backoff with jitter. The ceiling doubles per attempt up to max, and the delay
    /// falls evenly between half the ceiling and the ceiling. Attempt 6 would give 0.25·64 = 16,
    /// capped to 15.
    /// </summary>
    private static float getRetryDelaySeconds(float min, float max, int attempt)
    {
        float ceiling = Mathf.Min(max, min * Mathf.Pow(2f, (float)attempt));
        float delay = ceiling / 2f + UnityEngine.Random.Range(0f, ceiling / 2f);
        return delay;
    }

    public static bool isUsingVirtualBundles ()
    {
        return false;
    }

    /// <summary>
    /// Used as the manifest request's path segment. Platforms not listed, the editor included, get
    /// null, which concatenates as an empty segment.
    /// </summary>
    public static String getBundleFolder()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                return "Android";
            case RuntimePlatform.IPhonePlayer:
                return "iOS";
            case RuntimePlatform.WindowsPlayer:
                return "Windows";
            case RuntimePlatform.LinuxPlayer:
                return "Linux";
            case RuntimePlatform.OSXPlayer:
                return "OSX";
            case RuntimePlatform.WebGLPlayer:
                return "WebGL";
            default:
                return null;
        }
    }

    /// <summary>
    /// The build timestamp is the last path segment, so each build reads bundles from its own
    /// folder.
    /// </summary>
    protected String buildBundlePath (string timestamp)
    {
        String aPath = "https://cdn.studio-cdn.example/";

        aPath += "br-remastered";
        aPath += "/android";
        aPath += "/" + timestamp;

        return aPath;
    }
    #endregion

    #region world_specific_methods

    /// <summary>
    /// Must be set before setupMapPrefabs and ResizeSpriteToScreen, which read the stock areas and
    /// containers from it.
    /// </summary>
    public MapHandle MapHandler { 
        set {
            mapHandler = value;
        }
    }

    // DAILY BONUS CONFIGURATIONS
    public int RELIC_EXCHANGE_LIFE { get { return PlayerPrefs.GetInt ("relic_exchange_life", 20); } }
    /// <summary>
    /// Read back from the PlayerPrefs keys the JSONFILE branch writes, with the same defaults.
    /// </summary>
    public int RELIC_EXCHANGE_BANANA { get { return PlayerPrefs.GetInt ("relic_exchange_banana", 40); } }
    public int RELIC_ADVERT { get { return PlayerPrefs.GetInt ("relic_advert", 1); } }
    public int RELIC_ZONE { get { return PlayerPrefs.GetInt ("relic_zone", 25); } }

    public bool IsLevelDataLoaded { get { return levelDataLoaded; } }

    /// <summary>
    /// Before setupMapPrefabs has run, the list is created empty and this returns 2.
    /// </summary>
    public int getLoadedMapCount () {
        if (loadedMapPrefabs == null) {
            loadedMapPrefabs = new List<GameObject> ();
        }

        int amounts = loadedMapPrefabs.Count;

        // extra hidden layer :(
        amounts = amounts + 2; // 2 items in prefab loaded
        return amounts;
    }

    /// <summary>
    /// Instantiates each downloaded area prefab, parents the clones to the background container and
    /// finds the top map sprite. It then places one scroll bar at that sprite's upper edge. Returns
    /// the top sprite's name, e.g. "worldmap_background_3_d", or the default when nothing was
    /// downloaded. GameObject.Find must locate that name, or GetComponent on the null result
    /// throws.
    /// </summary>
    public String setupMapPrefabs ()
    {
        String topSprite = "worldmap_background_2_d"; // just a default
        topObj = mapHandler.lastStockArea;
        loadedMapPrefabs = new List<GameObject>();

        Debug.Log ("## Areas Downloaded: " + mapPrefabs.Count);

        List<String> keys = new List<string> (mapPrefabs.Keys);
        for (int i = 0; i < keys.Count; ++i)
        {
            String key = keys [i];
            GameObject aPrefab = mapPrefabs [key];

            // add these to the loadedMapPrefabs to be configured for scrolling and resizing
            if (null != aPrefab) {
                Debug.Log ("LOADING: " + aPrefab.name);
                GameObject newLayer = GameObject.Instantiate(aPrefab);

                loadedMapPrefabs.Add(newLayer);
                // Renaming drops the "(Clone)" suffix, so the name read below yields an object
                // name that Find can match.
                newLayer.name = aPrefab.name;
            }
        }

        // Get get what we've downloaded right?
        if (loadedMapPrefabs.Count > 0) {
            topSprite = loadedMapPrefabs [loadedMapPrefabs.Count - 1].name + "_d";
        }

        bottomObj = mapHandler.firstStockArea;
        topObj = GameObject.Find(topSprite);

        backgroundsContaner = mapHandler.backgroundContainers;
        uiBackground = mapHandler.uiBackground;

        SpriteRenderer secondSpriteRendererComp = topObj.GetComponent<SpriteRenderer>();

        for (int i = 0; i < loadedMapPrefabs.Count; ++ i) {
            loadedMapPrefabs[i].transform.SetParent(backgroundsContaner.transform);
        }

        // Add a scroll bar, its a world map so only need 1.

        if (secondSpriteRendererComp != null)
        {
            // The top edge of the top sprite: its centre y plus half its world height.
            float y = secondSpriteRendererComp.transform.position.y + (secondSpriteRendererComp.bounds.size.y / 2);

            GameObject scrollBarObj = new GameObject("end_scrollBar");
            var spriteRendererScrollBar = scrollBarObj.AddComponent<SpriteRenderer>();
            spriteRendererScrollBar.sprite = scrollBar;
            scrollBarObj.transform.SetParent(backgroundsContaner.transform);
            // z of -1 puts the bar in front of the background layers.
            scrollBarObj.transform.position = new Vector3(secondSpriteRendererComp.transform.position.x, y, -1);
            // Negative scale mirrors the sprite on both axes.
            scrollBarObj.transform.localScale = new Vector3(-1,-1,-1);
        }

        return topSprite;
    }
    // This is called after the WORLD MAP Scene is loaded
    // --> Afterwards called from WorldMap Controller's update method.
    public void ResizeSpriteToScreen(String lastArea)
    {
        // Scales the background container so the bottom sprite spans the screen width plus 10%.
        // For example, orthographicSize 5 on 1080×1920 gives worldHeight 10 and worldWidth 5.625;
        // a sprite 5 wide scales by 5.625/5·1.1 ≈ 1.24. Scroll limits reach a third of a sprite
        // beyond each end's centre. A missing bottom or top object returns early with scale and
        // limits unchanged.
        float gap = 0;

        float scale = 1.1f; // 10% bigger for stretching purposes... //at 5% will not work on older devices

        if (bottomObj == null) {
            bottomObj = GameObject.Find("worldmap_background_1_a"); // attempt to refind it?
            if (bottomObj == null) {
                return;
            }
        }

        var spriteRendererComp = bottomObj.GetComponent<SpriteRenderer>();
        if (topObj == null) {
            return;
        }
        var secondSpriteRendererComp = topObj.GetComponent<SpriteRenderer>();
        if (spriteRendererComp == null || secondSpriteRendererComp == null) {
            return;
        }
        //this is our width and height
        var width = spriteRendererComp.sprite.bounds.size.x;
        var height = spriteRendererComp.sprite.bounds.size.y;

        // this is what you would expect
        var worldHeight = Camera.main.orthographicSize * 2.0f;
        var worldWidth = worldHeight / Screen.height * Screen.width; 

        // no need for +GAP*2 since x=0 is in the middle of the screen. 2 gaps left and right with a width of GAP
        var myWidthRaw = worldWidth+gap; 
        var myResizeWidthScale = (myWidthRaw / width)*scale;

        // Scale the Background.
        backgroundsContaner.transform.localScale = new Vector3( myResizeWidthScale,myResizeWidthScale,1);

        LOWER_LIMIT = spriteRendererComp.transform.position.y - spriteRendererComp.bounds.size.y / 3;
        UPPER_LIMIT = secondSpriteRendererComp.transform.position.y + secondSpriteRendererComp.bounds.size.y /3; 

        //lets try scaling the UI background
        SpriteRenderer remasterUIBackground = uiBackground.GetComponent<SpriteRenderer> ();
        if (remasterUIBackground != null) {
            float width2 = remasterUIBackground.sprite.bounds.size.x;
            float extraBounds = 0.02f;
            // The UI background is sized to the screen width alone, plus a 0.02 margin, without
            // the 10% stretch.
            float ratio2 = (myWidthRaw / width2)+extraBounds;
            Debug.Log ("Background: " + ratio2);
            uiBackground.transform.localScale = new Vector3 (ratio2, ratio2, ratio2);
        }
    }


    /// <summary>
    /// Loads the bundle holding a level unless that level is already loaded. Level 3945 drops its
    /// last three digits to "3", giving bundle "3000-3909". A level under 100 makes Remove throw.
    /// The request starts directly, not through the queue, and requestedLevel is set before it
    /// starts.
    /// </summary>
    public void queueLevel(int level)
    {
        levelDataLoaded = false;

        if (null != loadedLevelData) {
            if (level == loadedLevelData.levelId) {
                // data already loaded
                levelDataLoaded = true;
                return; // dont bother...
            }
        }
        Debug.Log ("Queueing asset level: " + level);


        String myLevel = level.ToString();
        myLevel = myLevel.Remove(myLevel.Length-3, 3);

        String bundleToLoad = myLevel + "000-" + myLevel + "909";

        Debug.Log ("Bundle String: " + bundleToLoad);

        AssetRequest req = new AssetRequest();

        req.type = RequestType.LEVEL;
        req.sourceName = bundleToLoad;
        req.destName = "" + bundleToLoad; // filename which should be in the cdn
        int versionNumber = PlayerPrefs.GetInt (bundleToLoad, -1);
        // Uses the version the bundle was last loaded with, so the cached copy matches, falling
        // back to assetVersion for a bundle never loaded.
        req.bundleVersion = versionNumber >= 0 ? versionNumber : assetVersion;

        requestedLevel = level;

        StartCoroutine (loadItem(req));
    }

    public void queueZoneIcons (int currentZone)
    {
        // Example: currentZone 38 gives zone 39, areaNum "3", icon name "zone_icon_30-39" and
        // bundle "3000-3909". currentZone 39 moves to area "4". Zones 1 to 9 give an empty
        // areaNum, so the name is "zone_icon_0-9".
        int zone = currentZone + 1;
        String zoneString = zone.ToString ();
        String areaNum = zoneString.Substring (0, zoneString.Length - 1);
        String zone1 = areaNum + "0";
        String zone2 = areaNum + "9";
        String iconName = "zone_icon_" + zone1 + "-" + zone2;
        Debug.Log (iconName);

        // make sure we aren't picking up the same zobe string
        bool bQueue = false;
        // The name is stored before the bundle check below, so a repeated call for the same group
        // returns without queueing, even if its bundle was missing the first time.
        if (String.IsNullOrEmpty (loadedZonesIconString)) {
            loadedZonesIconString = iconName;
            bQueue = true;
        } else {
            if (!loadedZonesIconString.Equals (iconName)) {
                loadedZonesIconString = iconName;
                bQueue = true;
            }
        }

        if (bQueue) {

            string bundleToLoad = areaNum + "000-" + areaNum + "909";

            Debug.Log ("Bundle String: " + bundleToLoad);

            // With no manifest list yet the check is skipped and the request goes out anyway.
            if (null != allBundles) {
                if (!allBundles.Contains (bundleToLoad)) {
                    Debug.Log ("Asset Bundle - Not Downloaded: " + bundleToLoad);
                    return; // don't bother...
                }
            }
            AssetRequest req = new AssetRequest();

            req.type = RequestType.ZONE;
            req.sourceName = bundleToLoad;
            req.destName = "" + bundleToLoad; // filename which should be in the cdn
            int versionNumber = PlayerPrefs.GetInt (bundleToLoad, -1);
            req.bundleVersion = versionNumber >= 0 ? versionNumber : assetVersion;

            StartCoroutine (loadItem(req));
        }
    }

    public ZoneData getZoneData()
    {
        return loadedZoneData;
    }

    public LevelData getLevelData()
    {
        // Returns a fresh empty LevelData rather than null, so callers can read it before any
        // level has loaded; each such call creates a new instance.
        if (loadedLevelData == null) {
            return new LevelData();
        }

        return loadedLevelData;
    }

    public Sprite[] getLevelBubbles()
    {
        return loadedLevelBubbles;
    }

    public Sprite[] getLevelContainers()
    {
        return loadedLevelContainers;
    }

    public Sprite getLevelBackground()
    {
        return loadedLevelBackground;
    }
        
    public Sprite[] getZoneIcons()
    {
        return loadedZoneIcons;
    }

    public Dictionary<String, object> getDailyBonusData()
    {
        return DAILY_BONUS_DATA;
    }

    #endregion

    /// <summary>
    /// One download job. It keeps its type, its lifecycle state, its remaining tries and the web
    /// request while running. The same object moves between the BAM lists across retries.
    /// </summary>
    private class AssetRequest
    {
        public RequestType type;
        public RequestState state;
        private float maxFraction;

        /// <summary>
        /// Counts down on each ERROR in loadItem; reaching 0 ends the retries.
        /// </summary>
        public int triesLeft = MAX_RETRIES;
        /// <summary>
        /// -1 means no explicit version; the branches then fall back to assetVersion.
        /// </summary>
        public int bundleVersion = -1;

        public OnComplete onCompleteCallback;
        public String sourceName, destName, destBundle;

        public WWW loader;

        public AssetRequest()
        {

        }

        private float calculateFraction()
        {
            float retVal = 0.0f;
            switch(state)
            {
                case RequestState.INIT:
                case RequestState.QUEUED:
                {
                    retVal = 0.0f;
                    break;
                }
                case RequestState.WORKING:
                {
                    // Valid only while running, since loader is assigned in loadItem right after
                    // the state becomes WORKING.
                    retVal = loader.progress;
                    break;
                }
                case RequestState.COMPLETED:
                {
                    retVal = 1.0f;
                    break;
                }
                case RequestState.ERROR:
                {
                    retVal = 0.0f;
                    break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Clamps progress to 0..1 and never reports less than its highest earlier value. For
        /// example, 0.6 progress followed by an ERROR, which yields 0, still returns 0.6.
        /// </summary>
        public float fractionComplete()
        {
            float retVal = calculateFraction();
            if (retVal < 0)
                retVal = 0;
            if (retVal > 1)
                retVal = 1;
            if(retVal > maxFraction)
            {
                maxFraction = retVal;
                return retVal;
            }

            return maxFraction;
        }
    }

    /// <summary>
    /// INIT is the first member, so it is the state of a newly built AssetRequest until
    /// queueRequest sets QUEUED.
    /// </summary>
    private enum RequestState
    { 
        INIT,
        QUEUED,
        WORKING,
        COMPLETED,
        ERROR
    };
}
