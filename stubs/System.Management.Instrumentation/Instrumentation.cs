// Stand-in for the WMI provider extensions (System.Management.Instrumentation) on a machine without
// WMI, such as Mono here: only the members that Elretra.Pcmover.CSCS.WmiProvider uses. That is
// built against the .NET Framework's assembly; this one serves at run time only where that one is
// missing. With no WMI to publish to, publishing and firing events fail as they do where the
// provider is not installed.
using System;
using System.Configuration.Install;
using System.Reflection;

namespace System.Management.Instrumentation
{
    public class WmiProviderInstallationException : Exception
    {
        public WmiProviderInstallationException(string message) : base(message)
        {
        }
    }

    public static class InstrumentationManager
    {
        public static void Publish(object value) =>
            throw new WmiProviderInstallationException("WMI is not available on this machine");

        public static void Revoke(object value)
        {
        }

        public static void UnregisterAssembly(Assembly assembly)
        {
        }
    }

    public static class Instrumentation
    {
        public static void Fire(object eventData) =>
            throw new InvalidOperationException("WMI is not available on this machine");
    }

    public enum InstrumentationType
    {
        Event
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class InstrumentationClassAttribute : Attribute
    {
        public InstrumentationClassAttribute(InstrumentationType instrumentationType)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ManagementQualifierAttribute : Attribute
    {
        public ManagementQualifierAttribute(string name)
        {
        }

        public object Value { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ManagementEntityAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ManagementKeyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ManagementProbeAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ManagementTaskAttribute : Attribute
    {
    }

    public class DefaultManagementInstaller : Installer
    {
    }

    public class DefaultManagementProjectInstaller : Installer
    {
    }
}
