using System;
using System.Collections.Generic;

[Serializable]
public class BundleStorage
{
    public List<BundleCRC> bundles = new List<BundleCRC>();

    /// <summary>
    /// 0, no check, where none is stored for exactly that name.
    /// </summary>
    public uint GetCRC(string bundleName)
    {
        foreach (BundleCRC bundle in bundles)
        {
            if (bundle.name == bundleName)
            {
                return bundle.crc;
            }
        }

        return 0;
    }
}

[Serializable]
public class BundleCRC
{
    public string name;
    public uint crc;
}
