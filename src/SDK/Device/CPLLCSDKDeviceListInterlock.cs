/*
 * Builds its button list as an interlock list and passes the current selection and mode changes on
 * to that list, logging each step to the console callback when one is set.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
  public class CPLLCSDKDeviceListInterlock : CPLLCSDKDeviceButtonList
  {
    public CPLLCSDKDeviceListInterlock(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number = 10)
      : base(owner, device, item, number)
    {
    }

    protected override CPLLCSDKExtensionUIButtonList newList(string item, int number)
    {
      if (onConsole != null)
        onConsole(string.Format("CPLLCSDKDeviceListInterlock.newList device = {0} item = {1} number ={2}", getDevice().Name,
          item, number));
      // The cover type comes from the device settings, so every list this method creates uses that
      // setting.
      return new CPLLCSDKExtensionUIListInterlock(getOwner(), getSettings().coverType, 100, item, number);
    }

    public string Current
    {
      get
      {
        // Gives an empty string when the list is not an interlock list or has no current value.
        return (_list as CPLLCSDKExtensionUIListInterlock)?.Current ?? string.Empty;
      }
    }

    /// <summary>
    /// If the list is not an interlock list, the mode is only logged and not applied.
    /// </summary>
    public void setMode(string mode)
    {
      if (onConsole != null)
        onConsole("CPLLCSDKDeviceListInterlock.setMode device = " + getDevice().Name + " mode =" + mode);
      (_list as CPLLCSDKExtensionUIListInterlock)?.setMode(mode);
    }
  }
}
