using Elretra.Tools.Helpers;
using System;
using System.Management.Instrumentation;

namespace Elretra.Pcmover.CSCS.WmiProvider
{
  /*
   * Base class for things managed by WMI.
   */
  public class InstanceBase
  {
    /*
     * If this instance cannot be updated because of an error, set to false
     */
    bool _isRegistered = true;
    bool _published;

    internal void Revoke()
    {
      // Revoke only what was published, so repeated calls skip InstrumentationManager.
      if (_published)
      {
        InstrumentationManager.Revoke(this);
        _published = false;
      }
    }

    internal bool Publish()
    {
      if (_isRegistered)
      {
        try
        {
          Revoke(); // Revoke is needed before publish, else there could be duplicates in WMI
          InstrumentationManager.Publish(this);
          _published = true;
        }
        catch (WmiProviderInstallationException)
        {
          // After a failure, later Publish and FireEvent calls skip WMI and return false.
          _isRegistered = false;
        }
      }

      return _isRegistered;
    }

    internal bool FireEvent(object e)
    {
      if (_isRegistered)
      {
        try
        {
          Instrumentation.Fire(e);
        }
        catch (Exception)
        {
          // A failure to fire also stops all further publishing and events.
          _isRegistered = false;
        } 
      }

      return _isRegistered;
    }
  }
}
