/*
 * Loads a relay namespace and shared access signature credentials for one application from the
 * 64-bit local-machine registry. It turns them into the token provider that the rest of the class
 * hands to WCF. The constructor reads the key and, if it is plain text, stores it again in
 * protected form. Setup replaces the credentials in memory and optionally in the registry, and
 * Uninstall deletes the stored values. ListRelays, CreateDuplexChannelFactory, AddBehavior and
 * SasCredential all use the same ServiceNamespace and tokenProvider, so their results depend on
 * whichever of the constructor or Setup last set them.
 */
using Microsoft.ServiceBus;
using Microsoft.ServiceBus.Messaging;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Text;

namespace Elretra.Tools.Helpers.Wcf
{
	public class AzureWCFRelay
	{
		private static readonly string relayNameValue = "RelayName"; // Value Name to store the Relay = ServiceNamespace
		private static readonly string keyNameValue = "KeyName"; // Value Name to store the SAS Key Name
		private static readonly string keyValue = "Key"; // Value Name to store the SAS Key
		private static readonly string regKeyName = "WCFRelay";
		private readonly string relayKey;
		private readonly string appKey;
		private TransportClientEndpointBehavior _sasCredential;
		private TokenProvider tokenProvider = null;

		public AzureWCFRelay(string appName = null)
		{
			// A null appName falls back to a fixed default. relayKey is the WCFRelay subkey under
			// the application key, and Uninstall deletes that subkey as a whole.
			appKey = @"SOFTWARE\Elretra\" + (appName ?? "PCmover");
			relayKey = appKey + @"\" + regKeyName;
			// read the Azure Relay Settings out of the Registry
			var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
			var subkey = key.OpenSubKey(relayKey, false);
			if (subkey != null)
			{
				ServiceNamespace = subkey.GetValue(relayNameValue)?.ToString();
				var keyName = subkey.GetValue(keyNameValue)?.ToString();
				string sasKey = null;
				try
				{
					var valueKind = subkey.GetValueKind(keyValue);
					if (valueKind == RegistryValueKind.Binary)
					{
						var data = (byte[])subkey.GetValue(keyValue);
						// Binary values hold the key encrypted with ProtectedData at machine
						// scope, in the form written by Setup and by the upgrade below.
						data = ProtectedData.Unprotect(data, null, DataProtectionScope.LocalMachine);
						sasKey = Encoding.UTF8.GetString(data);
					}
					else if (valueKind == RegistryValueKind.String)
					{
						sasKey = subkey.GetValue(keyValue).ToString();
						try
						{
							// upgrade the key to a secure registry entry.
							subkey.Close();
							// The key is reopened writable. Without write access this throws
							// SecurityException, which is swallowed so the plain-text key read
							// above is still used.
							subkey = key.OpenSubKey(relayKey, true);
							if (subkey != null)
							{
								var data = Encoding.UTF8.GetBytes(sasKey);
								data = ProtectedData.Protect(data, null, DataProtectionScope.LocalMachine);
								subkey.SetValue(keyValue, data, RegistryValueKind.Binary);
							}
						}
						catch (SecurityException)
						{
						}
					}
				}
				catch (System.IO.IOException ex)
				{
					Trace.WriteLine("AzureWCFRelay: value doesn't exist " + ex.Message);
				}	
				// subkey is null here if the writable reopen found nothing, hence the null check.
				subkey?.Close();

				// All three values must be present. Otherwise tokenProvider stays null and the
				// instance converts to false.
				if (!string.IsNullOrEmpty(ServiceNamespace) && !string.IsNullOrEmpty(keyName) && !string.IsNullOrEmpty(sasKey))
				{
					tokenProvider = TokenProvider.CreateSharedAccessSignatureTokenProvider(keyName, sasKey);
				}
			}
		}

		public string ServiceNamespace { get; private set; }

		public TransportClientEndpointBehavior SasCredential
		{
			get
			{
				// Built once on first use from the tokenProvider current at that moment. A later
				// Setup does not change a behavior that was already built.
				if (_sasCredential is null)
				{
					_sasCredential = new TransportClientEndpointBehavior
					{
						TokenProvider = tokenProvider
					};
				}
				return _sasCredential;
			}
		}

		/// <summary>
		/// True if the relay has been set up and may be used.
		/// </summary>
		/// <param name="x"></param>
		public static implicit operator bool(AzureWCFRelay x)
		{
			return (x.tokenProvider != null);
		}

		/// <summary>
		/// Setup the access to the relay
		/// </summary>
		/// <param name="relayName"></param>
		/// <param name="keyName"></param>
		/// <param name="key"></param>
		/// <returns>True if the settings are saved.</returns>
		public bool Setup(string relayName, string keyName, string key, bool bPersistent = false)
		{
			try
			{
				if (!string.IsNullOrEmpty(relayName) && !string.IsNullOrEmpty(keyName) && !string.IsNullOrEmpty(key))
				{
					ServiceNamespace = relayName;
					tokenProvider = TokenProvider.CreateSharedAccessSignatureTokenProvider(keyName, key);
					// A non-persistent setup lives only in this instance. A new AzureWCFRelay
					// reads the registry again and will not see it.
					if (!bPersistent)
					{
						return true;
					}
					var regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).CreateSubKey(relayKey, true);
					if (regKey != null)
					{
						regKey.SetValue(relayNameValue, relayName);
						regKey.SetValue(keyNameValue, keyName);
						var data = Encoding.UTF8.GetBytes(key);
						data = ProtectedData.Protect(data, null, DataProtectionScope.LocalMachine);
						regKey.SetValue(keyValue, data, RegistryValueKind.Binary);
						regKey.Close();
						return true;
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Exception in Setup: " + ex.Message);
			}
			// Reached on empty arguments, a null registry key or any exception. So even a failed
			// persistent save leaves the instance unusable, while ServiceNamespace keeps the new
			// name.
			tokenProvider = null;
			return false;
		}

		/// <summary>
		/// Removes the settings for the Relay and key.
		/// </summary>
		/// <returns>True, if settings were successfully removed.</returns>
		public bool Uninstall()
		{
			try
			{
				var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(appKey, true);
				if (key != null)
				{
					// DeleteSubKey throws if the subkey is absent; this is caught below and
					// returns false. Credentials already loaded in memory are not cleared.
					key.DeleteSubKey(regKeyName);
					key.Close();
					return true;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Exception in Uninstall: " + ex.Message);
			}
			return false;
		}

		/// <summary>
		/// List all the relays if the access information has been set.
		/// </summary>
		/// <returns>A list of relays. If we don't have the needed information, the list will be empty.</returns>
		public List<string> ListRelays()
		{
			var relays = new List<string>();
			try
			{
				// Relays are listed through the namespace's HTTPS management address. Each path is
				// then rebuilt as a service-bus URI, the same form that RelayUriProperties and
				// CreateDuplexChannelFactory produce.
				Uri address = ServiceBusEnvironment.CreateServiceUri("https", ServiceNamespace, "", true);
				var namespaceManager = new NamespaceManager(address, tokenProvider);
				var relayDescriptions = namespaceManager.GetRelays();
				foreach (var relay in relayDescriptions)
				{
					var uri = ServiceBusEnvironment.CreateServiceUri(LlEndpoint.UriSchemeServiceBus, ServiceNamespace, relay.Path);
					relays.Add(uri.ToString());
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Exception in ListRelays: " + ex.Message);
				// Rethrown after tracing, so callers such as RelayDiscoveryMethod see the failure.
				throw;
			}
			return relays;
		}

		public DuplexChannelFactory<T> CreateDuplexChannelFactory<T>(object callbacks, string endpointName, string path)
		{
			try
			{
				var uri = ServiceBusEnvironment.CreateServiceUri(LlEndpoint.UriSchemeServiceBus, ServiceNamespace, path);
				var endpointAddress = new EndpointAddress(uri);
				var factory = new DuplexChannelFactory<T>(callbacks, endpointName, endpointAddress);
				factory.Endpoint.Behaviors.Add(SasCredential);
				return factory;
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Exception in CreateDuplexChannelFactory: " + ex.Message);
			}
			// Null means the factory could not be built, so callers must check for it.
			return null;
		}
		public bool AddBehavior(ServiceEndpoint endpoint)
		{
			if(endpoint.Binding.Scheme == LlEndpoint.UriSchemeServiceBus)
			{
				// Only service-bus endpoints need the credential. Endpoints with other schemes are
				// left alone and still return true.
				if (tokenProvider == null)
				{
					return false;
				}
				endpoint.Behaviors.Add(SasCredential);
			}
			return true;
		}
	}
}
