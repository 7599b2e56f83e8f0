using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// A platform's input and output: the settings file that pre-fills its configuration items,
    /// and the sign-in error placed on its items.
    /// </summary>
    public class CPLLCIO
    {
        public CPLLCIO(bool hasPhysicalIO, DriverImplementationResources resources)
        {
        }

        /// <summary>
        /// Replaces each item's default with the value the settings file (FillIns) holds for its
        /// id, if any.
        /// </summary>
        public static void fillIn(List<ConfigurationItem> items)
        {
            var fillIns = new FillIns(typeof(CPLLCIO).Assembly);
            foreach (var item in items)
            {
                item.DefaultValue = fillIns.getParameter(item.Id, item.DefaultValue);
            }
        }

        /// <summary>
        /// Puts the driver's errorsOn message on each of its items.
        /// </summary>
        public static void invalidUsernamePassword(Dictionary<string, string> errors, CPLLCSDKDriver driver)
        {
            foreach (var key in driver.errorKeys)
            {
                errors[key] = driver.errorMessage;
            }
        }
    }
}
