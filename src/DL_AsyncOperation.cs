/// <summary>
/// A level load handed out by DL_AssetBundleManager.LoadLevelAsync.
/// </summary>
public class DL_AsyncOperation
{
    protected float _progress;
    protected bool _isDone;

    public float progress
    {
        get { return _progress; }
    }

    public bool isDone
    {
        get { return _isDone; }
    }
}
