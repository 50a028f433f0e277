/*
 * Shared singleton that gives the product key from the settings of the active package and the
 * device's unique key. Both values come from PackageSettingService.
 */
using MireLio.Util.Activation;
using MireLio.Util.Content;

namespace MireLio.Util
{
    public class MySysManager
    {
        private static MySysManager mySysManager;
        public static MySysManager getInstance()
        {
            if (mySysManager == null)
            {
                mySysManager = new MySysManager();
            }
            return mySysManager;
        }

        public string getProductKey()
        {
            // The active package is chosen by ContentSyncService from all packages that
            // PackageService knows.
            return PackageSettingService.getPackageSetting(ContentSyncService.getInstance().getActivePackage(PackageService.getInstance().all())).product_key;
        }

        public string getDeviceUniqueKey()
        {
            return PackageSettingService.uniqueKey;
        }

    }
}
