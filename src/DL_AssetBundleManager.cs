using UnityEngine;
using System.Collections;
using System;
using P31RestKit;
using AssetBundles;


public static class DL_AssetBundleManager
{
    /// <summary>
    /// ServerLink reads and writes the same field that InitializeSourceURL hands to the manager, so
    /// a new value takes effect only when Init runs after it is set.
    /// </summary>
    public static string ServerLink { get { return _AndroidServer; } set { _AndroidServer = value; } }
    private static string _AndroidServer = "http://bundles.example/assetbundlefiles/DL";
    private static MonoBehaviour GameObjectToStartCorutine;
    /// <summary>
    /// _init becomes true only at the end of Init, while _isGO becomes true as soon as a host is
    /// stored.
    /// </summary>
    private static bool _init = false;
    private static bool _isGO = false;
    /// <summary>
    /// Минимальный шаг для отправки события о прогрессе загруки
    /// </summary>
    private static float _epsilon = 0.01f;

    /// <summary>
    /// Makes Initialize act once: only the first call stores a host and starts Init, and later
    /// calls with another MonoBehaviour are ignored.
    /// </summary>
    private static bool startInit;


    /// <summary>
    /// Reading init before Init finishes calls EmengersyInit, which creates a host only if none
    /// exists yet. It does not wait, so the loops below poll this getter every frame until Init
    /// sets the flag.
    /// </summary>
    private static bool init
    {
        get
        {
            if (!_init)
            {
                EmengersyInit();
            }
            return _init;
        }
        set { _init = value; }
    }

    /// <summary>
    /// Public entry points check isGo. With no host yet, it creates one through EmengersyInit and
    /// Initialize, which sets _isGO, so the request goes ahead.
    /// </summary>
    private static bool isGo
    {
        get
        {
            if (!_isGO)
            {
                EmengersyInit();
            }
            return _isGO;
        }
    }

    /// <summary>
    /// All coroutines of this class run on the given component, so they stop if its GameObject is
    /// deactivated or destroyed.
    /// </summary>
    public static void Initialize(MonoBehaviour GameObject)
    {
        if (!startInit)
        {
            startInit = true;
            GameObjectToStartCorutine = GameObject;
            _isGO = true;
            GameObjectToStartCorutine.StartCoroutine(Init());
        }
    }

    private static void EmengersyInit()
    {
        if (!_isGO)
        {
            UnityEngine.Debug.Log("Emenrgy ");

            // Creates a new GameObject carrying the empty private Dump component, used only as a
            // coroutine host.
            GameObject GameObjectController = new GameObject("AssetBundleControler");
            MonoBehaviour dump = GameObjectController.AddComponent<Dump>();
            Initialize(dump);
        }
    }

    private static IEnumerator Init()
    {
        InitializeSourceURL();

        bool isItOdrLink = AssetBundleManager.BaseDownloadingURL.ToLower().StartsWith("odr://");

        if (!isItOdrLink)
        {
            yield return GameObjectToStartCorutine.StartCoroutine(LoadManifest(false));
        }

        // Runs both when the server load failed and when it was skipped.
        if (!AssetBundleManager.ManifestExist)
        {
            yield return GameObjectToStartCorutine.StartCoroutine(LoadManifest(true));
        }

        // Registered after the manifest steps, so it does not redirect the manifest requests of
        // this run.
        AssetBundleManager.overrideBaseDownloadingURL += CheckIfInBuild;

        // Setting this releases every coroutine that is waiting on init.
        init = true;
    }

    /// <summary>
    /// For bundles listed in levelsInBuild, clears their earlier errors and returns the
    /// streaming-assets base folder. For any other name it returns null.
    /// </summary>
    private static string CheckIfInBuild(string bundleName)
    {
        bool contain = CheckBundleName(bundleName);

        if (contain)
        {
            AssetBundleManager.ClearErrorsForBundle(bundleName);
            return Application.streamingAssetsPath + "/internalBundles/" + Utility.GetPlatformName();
        }

        return null;
    }
    public static bool CheckBundleName(string bundleName)
    {
        foreach (AssetBundleName bundle in DL_AssetBundleController.Instance.levelsInBuild)
        {
            // The lower-cased enum name, alone or with "_scene" added, is compared with bundleName
            // as given, so bundleName must already be lower case. An entry VillageHouse matches
            // "villagehouse" and "villagehouse_scene" but not "VillageHouse".
            if (bundle.ToString().ToLower() == bundleName || bundle.ToString().ToLower() + "_scene" == bundleName)
            {
                return true;
            }
        }

        return false;
    }

    private static void InitializeSourceURL()
    {
        AssetBundleManager.SetSourceAssetBundleURL(_AndroidServer);
    }

    /// <summary>
    /// When fromStreamingAssets is set, the manifest override is attached only for this request and
    /// removed afterwards, whether or not the manifest loaded. If the manager returns no request,
    /// nothing is awaited and only the result is logged.
    /// </summary>
    private static IEnumerator LoadManifest(bool fromStreamingAssets)
    {
        if (fromStreamingAssets)
        {
            AssetBundleManager.overrideBaseDownloadingURL += OverrideManifestURLByStreamingAssets;
        }

        AssetBundleLoadManifestOperation request = AssetBundleManager.Initialize(false);
        if (request != null)
        {
            yield return GameObjectToStartCorutine.StartCoroutine(request);
        }

        if (AssetBundleManager.ManifestExist)
        {
            UnityEngine.Debug.LogWarning("Manifest downloaded succesfully fromStreamingAssets " + fromStreamingAssets);
        }
        else
        {
            UnityEngine.Debug.LogWarning("Manifest downloaded failed fromStreamingAssets " + fromStreamingAssets);
        }

        if (fromStreamingAssets)
        {
            AssetBundleManager.overrideBaseDownloadingURL -= OverrideManifestURLByStreamingAssets;
        }
    }

    private static string OverrideManifestURLByStreamingAssets(string bundleName)
    {
        UnityEngine.Debug.LogError("OverrideManifestURLByStreamingAssets " + bundleName + " platformname " + Utility.GetPlatformName());

        // Only the manifest bundle, whose name equals the platform name, is redirected to the
        // internalBundles folder.
        if (bundleName == Utility.GetPlatformName())
        {
            return Application.streamingAssetsPath + "/internalBundles/" + Utility.GetPlatformName();
        }
        return null;
    }

    /// <summary>
    /// Тут можно установить новый шаг телеграммы о прогрессе загрузки
    /// </summary>
    public static float epsilon
    {
        get
        {
            return _epsilon;
        }
        set
        {
            // Values outside the open range (0, 1) are ignored without a message, so setting 0 or
            // 1 keeps the previous step.
            if (value > 0 && value < 1)
            {
                _epsilon = value;
            }
        }
    }

    /// <summary>
    /// Метод для загрузки бандла
    /// </summary>
    public static void DownloadAssetBundle(AssetBundleName assetBundleName, Action<bool> FinishCallback = null, Action<float> ProgressCallback = null)
    {
        // A request for None does nothing, and no callback is invoked.
        if (assetBundleName!=AssetBundleName.None)
        if (isGo)
        {
            string targetBundle = assetBundleName.ToString().ToLower();
            GameObjectToStartCorutine.StartCoroutine(DownloadAssetBundles(targetBundle, FinishCallback, ProgressCallback));
        }
    }
    /// <summary>
    /// Метод для загрузки бандла
    /// </summary>
    public static void DownloadAssetBundle(AssetBundleName assetBundleName, Action<bool,string> FinishCallback = null, Action<float,string> ProgressCallback = null)
    {
        if (assetBundleName != AssetBundleName.None)
            if (isGo)
        {
            string targetBundle = assetBundleName.ToString().ToLower();
            // The lower-cased bundle name also serves as the message passed to both callbacks, so
            // a single handler can tell the bundles apart.
            GameObjectToStartCorutine.StartCoroutine(DownloadAssetBundles(targetBundle, targetBundle, FinishCallback, ProgressCallback));
        }
    }
    /// <summary>
    /// Метод для загрузки бандла
    /// </summary>
    public static void DownloadAssetBundle(string assetBundleName, Action<bool> FinishCallback = null, Action<float> ProgressCallback = null)
    {
        if (isGo)
        {
            string targetBundle = assetBundleName.ToLower();
            GameObjectToStartCorutine.StartCoroutine(DownloadAssetBundles(targetBundle, FinishCallback, ProgressCallback));
        }
    }
    /// <summary>
    /// Метод для загрузки бандла
    /// </summary>
    public static void DownloadAssetBundle(string assetBundleName, Action<bool,string> FinishCallback = null, Action<float,string> ProgressCallback = null)
    {
        if (isGo)
        {
            string targetBundle = assetBundleName.ToLower();
            GameObjectToStartCorutine.StartCoroutine(DownloadAssetBundles(targetBundle, targetBundle, FinishCallback, ProgressCallback));
        }
    }
    public static void DownloadAssetBundle<T>(string assetBundleName,T message, Action<bool,T> FinishCallback = null, Action<float,T> ProgressCallback = null)
    {
        if (isGo)
        {
            string targetBundle = assetBundleName.ToLower();
            // message is passed unchanged to every progress and finish call of this request.
            GameObjectToStartCorutine.StartCoroutine(DownloadAssetBundles<T>(targetBundle, message, FinishCallback, ProgressCallback));
        }
    }

    public static void DownloadAssetBundle(AssetBundleName assetBundleName, Action<bool,AssetBundleName> FinishCallback, Action<float> ProgressCallback = null)
    {
        if (assetBundleName != AssetBundleName.None)
        if (isGo)
        {
            GameObjectToStartCorutine.StartCoroutine(DownloadAssetBundles(assetBundleName, FinishCallback, ProgressCallback));
        }
    }

    /// <summary>
    /// Loads only the bundle file, without its assets, and checks it against the CRC stored for
    /// this name. The request runs as its own coroutine while this one polls it once per frame.
    /// </summary>
    private static IEnumerator DownloadAssetBundles<T>(string assetBundleName, T message, Action<bool,T> FinishCallback, Action<float,T> ProgressCallback)
    {
        if (!init)
        {
            UnityEngine.Debug.LogError("Initialize before use!!!");
            while (!init)
            {
                yield return null;
            }
        }

        AssetBundleManager.ClearErrorsForBundle(assetBundleName);
        bool success = false;

        uint crc = DL_AssetBundleController.Instance.BundleStorage.GetCRC(assetBundleName);

        BundleOnlyLoadOperation request = AssetBundleManager.LoadAssetBundleWithoutLoadingAssets(assetBundleName, crc);
        if (request != null)
        {
            float progres = 0;
            float nextprogres = 0;

            GameObjectToStartCorutine.StartCoroutine(request);

            while (!request.IsDone())
            {
                if (ProgressCallback != null)
                {

                    nextprogres = AssetBundleManager.GetOperationProgress(assetBundleName);

                    if (progres != nextprogres)
                    {

                        // Progress is sent only when it rises above the last reported value by
                        // more than epsilon. With epsilon 0.01 and a last value of 0, a reading of
                        // 0.005 sends nothing, and a later 0.012 is sent and becomes the new base.
                        if (nextprogres > progres + epsilon)
                        {
                            ProgressCallback(nextprogres, message);
                            progres = nextprogres;
                        }
                    }

                }

                yield return null;
            }

            // bundleFound decides success. A null request leaves success false, yet the final
            // progress and the finish callback still fire.
            success = request.bundleFound;
        }

        if (ProgressCallback != null)
        {
            // Final progress 1 is sent even on failure, so a progress bar reaches full before the
            // finish callback runs.
            ProgressCallback(1, message);
        }

        if (FinishCallback != null)
        {
            FinishCallback(success, message);
        }

        yield return null;
    }

    /// <summary>
    /// Same flow as the generic version, but without a message argument.
    /// </summary>
    private static IEnumerator DownloadAssetBundles(string assetBundleName, Action<bool> FinishCallback, Action<float> ProgressCallback)
    {
        if (!init)
        {
            UnityEngine.Debug.LogError("Initialize before use!!!");
            while (!init)
            {
                yield return null;
            }
        }

        AssetBundleManager.ClearErrorsForBundle(assetBundleName);
        bool success = false;

        uint crc = DL_AssetBundleController.Instance.BundleStorage.GetCRC(assetBundleName);

        BundleOnlyLoadOperation request = AssetBundleManager.LoadAssetBundleWithoutLoadingAssets(assetBundleName, crc);
        if (request != null)
        {
            float progres = 0;
            float nextprogres = 0;

            GameObjectToStartCorutine.StartCoroutine(request);

            while (!request.IsDone())
            {
                if (ProgressCallback != null)
                {

                    nextprogres = AssetBundleManager.GetOperationProgress(assetBundleName);

                    if (progres != nextprogres)
                    {

                        if (nextprogres > progres + epsilon)
                        {
                            ProgressCallback(nextprogres);
                            progres = nextprogres;
                        }
                    }

                }

                yield return null;
            }
            success = request.bundleFound;
        }

        if (ProgressCallback != null)
        {
            ProgressCallback(1);
        }

        if (FinishCallback != null)
        {
            FinishCallback(success);
        }

        yield return null;
    }

    /// <summary>
    /// Unlike the string overloads, this one sends no final progress of 1, and its finish callback
    /// receives the enum value rather than a string.
    /// </summary>
    private static IEnumerator DownloadAssetBundles(AssetBundleName assetBundleName, Action<bool, AssetBundleName> FinishCallback, Action<float> ProgressCallback)
    {
        if (!init)
        {
            UnityEngine.Debug.LogError("Initialize before use!!!");
            while (!init)
            {
                yield return null;
            }
        }

        string assetName = assetBundleName.ToString().ToLower();

        AssetBundleManager.ClearErrorsForBundle(assetName);
        bool success = false;

        // The CRC is looked up with the enum name in its original casing, while the manager
        // receives the lower-cased name.
        uint crc = DL_AssetBundleController.Instance.BundleStorage.GetCRC(assetBundleName.ToString());

        float progres = 0;
        float nextprogres = 0;

        BundleOnlyLoadOperation request = AssetBundleManager.LoadAssetBundleWithoutLoadingAssets(assetName, crc);
        if (request != null)
        {


            GameObjectToStartCorutine.StartCoroutine(request);

            while (!request.IsDone())
            {
                if (ProgressCallback != null)
                {

                    nextprogres = AssetBundleManager.GetOperationProgress(assetName);

                    if (progres != nextprogres)
                    {

                        if (nextprogres > progres + epsilon)
                        {
                            ProgressCallback(nextprogres);
                            progres = nextprogres;
                        }
                    }

                }

                yield return null;
            }
            success = request.bundleFound;
        }

        if (FinishCallback != null)
        {
            FinishCallback(success, assetBundleName);
        }
    }

    /// <summary>
    /// TempProgress is shared by both simulations, so two of them running at once reset and advance
    /// the same value.
    /// </summary>
    private static float TempProgress = 0;
    private static float timeStep = 0.1f;
    private static float progressStep = 0.1f;

    /// <summary>
    /// Every timeStep seconds, raises progress by progressStep / FakeProgressTime / 2. With
    /// FakeProgressTime 1, each 0.1 s step adds 0.05, so reaching 1 takes 20 steps, about 2
    /// seconds, which is about 2 × FakeProgressTime seconds in general.
    /// </summary>
    private static IEnumerator DownloadSimulation(Action<float> callback)
    {
        TempProgress = 0;
        while (TempProgress < 1)
        {
            yield return new WaitForSeconds(timeStep);
            TempProgress += (progressStep / DL_AssetBundleController.Instance.FakeProgressTime / 2);
            if (callback != null)
            {
                callback(TempProgress);
            }
        }
    }

    private static IEnumerator DownloadSimulation<T>(Action<float, T> callback, T message)
    {
        TempProgress = 0;
        while (TempProgress < 1)
        {
            yield return new WaitForSeconds(timeStep);
            TempProgress += (progressStep / DL_AssetBundleController.Instance.FakeProgressTime / 2);
            if (callback != null)
            {
                callback(TempProgress, message);
            }
        }
    }


    /// <summary>
    /// Метод для загрузки ассета из определенного бандла
    /// </summary>
    public static void GetAsset<T>(AssetBundleName assetBundleName, string assetName, Action<T> callback) where T : UnityEngine.Object
    {
        // Nothing is started for None, so the callback is never invoked.
        if (assetBundleName!=AssetBundleName.None)
        if (isGo)
        {
            GameObjectToStartCorutine.StartCoroutine(LoadAssetFromBandle<T>(assetBundleName.ToString().ToLower(), assetName, callback));
        }
    }
    /// <summary>
    /// Метод для загрузки ассета из определенного бандла
    /// </summary>
    private static IEnumerator LoadAssetFromBandle<T>(string assetBundleName, string assetName, Action<T> callback) where T : UnityEngine.Object
    {
        if (!init)
        {
            UnityEngine.Debug.LogError("Initialize before use!!!");
            while (!init)
            {
                yield return null;
            }
        }

        AssetBundleManager.ClearErrorsForBundle(assetBundleName);
        // The asset is requested as typeof(T) and read back as T. A null asset is only logged, and
        // with a null request nothing happens, so in both cases the callback does not run.
        AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync(assetBundleName, assetName, typeof(T));

        if (request != null)
        {
            yield return GameObjectToStartCorutine.StartCoroutine(request);

            T asset = request.GetAsset<T>();

            if (asset != null)
            {
                callback(asset);
            }
            else
            {
                UnityEngine.Debug.LogError("Asset " + assetName + " == null");
            }
        }
    }

    /// <summary>
    /// Метод для загрузки ассета из определенного бандла
    /// </summary>
    public static void GetAsset<T1, T2>(AssetBundleName assetBundleName, string assetName, Action<T1, T2> callback, T2 message) where T1 : UnityEngine.Object
    {
        if (assetBundleName != AssetBundleName.None)
        if (isGo)
            GameObjectToStartCorutine.StartCoroutine(LoadAssetFromBandle<T1, T2>(assetBundleName.ToString().ToLower(), assetName, callback, message));
    }
    /// <summary>
    /// Метод для загрузки ассета из определенного бандла
    /// </summary>
    private static IEnumerator LoadAssetFromBandle<T1, T2>(string assetBundleName, string assetName, Action<T1, T2> callback, T2 message) where T1 : UnityEngine.Object
    {
        // Waits like the single-type version but does not log the initialization error.
        if (!init)
        {
            while (!init)
            {
                yield return null;
            }
        }

        AssetBundleManager.ClearErrorsForBundle(assetBundleName);
        AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync(assetBundleName, assetName, typeof(T1));

        if (request != null)
        {
            yield return GameObjectToStartCorutine.StartCoroutine(request);

            T1 asset = request.GetAsset<T1>();

            if (asset != null)
            {
                callback(asset, message);
            }
            else
            {
                UnityEngine.Debug.LogError("Asset " + assetName + " == null");
            }
        }
    }

    /// <summary>
    /// Метод для загрузки уровня из бандла
    /// </summary>
    /// <param name="bundleName">Название бандла из перечисления, с уровнями должно быть "имя_scene" (VillageHouse_scene)</param>
    /// <param name="levelName">Название уровня</param>
    /// <param name="isAdditive">Накладывать ли уровень на текущий, либо заменить на новый</param>
    /// <returns></returns>
    public static DL_AsyncOperation LoadLevelAsync(AssetBundleName bundleName, string levelName, bool isAdditive = true)
    {
        // The operation is returned at once, even for None or before the load starts. Callers poll
        // it for progress and completion.
        DL_AsyncOperationFull result = new DL_AsyncOperationFull();
        if (bundleName!=AssetBundleName.None)
        if (isGo)
        {
            // Scene bundles carry the "_scene" suffix, so VillageHouse becomes
            // "villagehouse_scene".
            string bundle = bundleName.ToString().ToLower() + "_scene";

            GameObjectToStartCorutine.StartCoroutine(LoadLevel(result, bundle, levelName, isAdditive));
        }

        return result;
    }

    /// <summary>
    /// Lets LoadLevel set _progress and _isDone on the operation returned by LoadLevelAsync.
    /// </summary>
    private class DL_AsyncOperationFull : DL_AsyncOperation
    {
        public void SetProgres(float prog)
        {
            _progress = prog;
        }

        public void SetDone()
        {
            _isDone = true;
        }
    }

    /// <summary>
    /// Empty component, used only by EmengersyInit as a coroutine host.
    /// </summary>
    private class Dump : MonoBehaviour { }

    /// <summary>
    /// Waits for Init, then copies progress every frame while the request runs. Completion is set
    /// after the loop, without writing a final progress value.
    /// </summary>
    private static IEnumerator LoadLevel(DL_AsyncOperationFull operationAsync, string bundle, string levelName, bool isAdditive)
    {
        while (!init)
        {
            yield return null;
        }

        AssetBundleManager.ClearErrorsForBundle(bundle);
        AssetBundleLoadOperation request = AssetBundleManager.LoadLevelAsync(bundle, levelName, isAdditive);

        // A null request leaves the operation not done and its progress unchanged.
        if (request != null)
        {
            GameObjectToStartCorutine.StartCoroutine(request);

            while (!request.IsDone())
            {
                operationAsync.SetProgres(request.progres);
                yield return null;
            }

            operationAsync.SetDone();
        }
    }

    public static AssetBundleName GetBundleEnum(string Bundle)
    {
        AssetBundleName result = AssetBundleName.None;

        try
        {
            // Enum.Parse with this overload is case-sensitive, so "villagehouse" fails. Any
            // failure, including null or an unknown name, is logged, and None is returned.
            result = (AssetBundleName)Enum.Parse(typeof(AssetBundleName), Bundle);
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("Cant parse enum! " + e.Message);
        }

        return result;
    }

    /// <summary>
    /// Метод для остановки загрузки бандлов
    /// </summary>
    public static void KillAllRequest()
    {
        // Stops every coroutine on the host: pending downloads and level loads, and any other
        // coroutine of that component. Stopped work invokes no callbacks. Init, if it was still
        // running, starts again.
        GameObjectToStartCorutine.StopAllCoroutines();
        if (!_init)
        {
            // Detaches the streaming-assets manifest override in case the stop interrupted
            // LoadManifest(true) before it removed it, then runs Init again from the start.
            AssetBundleManager.overrideBaseDownloadingURL -= OverrideManifestURLByStreamingAssets;
            GameObjectToStartCorutine.StartCoroutine(Init());
        }
    }

    public static void CopyToStreamingAssets()
    {
    }
}
