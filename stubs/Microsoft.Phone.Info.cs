// Stand-in for the phone's Microsoft.Phone.Info: the device name is this machine's name, and there is no
// Live sign-in here, so no anonymous user ID.
using System;

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        public static object GetValue(string PropertyName)
        {
            return PropertyName == "DeviceName" ? Environment.MachineName : null;
        }
    }

    public static class UserExtendedProperties
    {
        public static object GetValue(string PropertyName)
        {
            return null;
        }
    }
}
