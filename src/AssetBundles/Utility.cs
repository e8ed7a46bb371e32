using UnityEngine;

namespace AssetBundles
{
    public class Utility
    {
        /// <summary>
        /// "iOS" on an iPhone, else "Android": the game's server is the Android one.
        /// </summary>
        public static string GetPlatformName()
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                return "iOS";
            }

            return "Android";
        }
    }
}
