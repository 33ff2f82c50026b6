using Microsoft.Phone.Info;
using Microsoft.Phone.Marketplace;

namespace JMapLibrary.cc.jmap.utils
{
    /// <summary>
    /// What the phone tells about this copy of the app.
    /// </summary>
    public class License
    {
        private LicenseInformation licenseInformation = new LicenseInformation();

        // 商店是否以試用版授權
        public bool IsTrial()
        {
            return this.licenseInformation.IsTrial();
        }

        // 手機製造商是否為 Nokia
        public bool CheckNokia()
        {
            return DeviceStatus.DeviceManufacturer.ToLower().Contains("nokia");
        }
    }
}
