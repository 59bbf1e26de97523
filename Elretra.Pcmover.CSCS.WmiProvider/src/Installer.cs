/*
 * These installer classes let installation tools register this assembly's WMI schema and events.
 */
using System.ComponentModel;
using System.Management.Instrumentation;

namespace Elretra.Pcmover.CSCS.WmiProvider
{
  [RunInstaller(true)]
  public class TestWmiInstaller : DefaultManagementInstaller
  {
  }

  [RunInstaller(true)]
  public class EventInstaller : DefaultManagementProjectInstaller
  {
  }
}
