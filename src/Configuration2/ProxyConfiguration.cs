/*
 * Turns a chosen proxy mode, address and credentials into the process-wide default web proxy.
 * Apply stores the settings in static fields, and LoadCurrentSettings builds an AutoWebProxy from
 * them: a direct proxy, a fixed WebProxy, or the current user's system settings, read through
 * WinHTTP or else from the runtime. AutoWebProxy either forwards to its inner proxy or asks
 * WinHTTP for a proxy by automatic detection or a configuration script. When built from WinHTTP
 * settings it calls LoadCurrentSettings again after its interval and takes over the new values, so
 * the static fields must keep holding the settings for as long as it lives.
 */
using System;
using System.Globalization;
using System.Net;
using System.Runtime.InteropServices;

namespace Configuration2
{
	internal sealed partial class ProxyConfiguration
	{
		private sealed partial class AutoWebProxy : IWebProxy
		{
			/// <summary>
			/// Returns every destination unchanged and reports every host as bypassed, so requests
			/// go direct; it stores credentials only so that the Credentials setter has somewhere
			/// to put them.
			/// </summary>
			internal sealed class DirectWebProxy : IWebProxy
			{
				private ICredentials credentials;

				public Uri GetProxy(Uri destination)
				{
					return destination;
				}

				public bool IsBypassed(Uri host)
				{
					return true;
				}

				public ICredentials Credentials
				{
					get
					{
						return credentials;
					}
					set
					{
						credentials = value;
					}
				}
			}

			/// <summary>
			/// The structs are laid out sequentially with Unicode strings to match what the native
			/// functions read and fill in, and SetLastError lets GetAutoProxy read the failure code
			/// afterwards.
			/// </summary>
			internal sealed class WinHttpNative
			{
				[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
				public struct AutoProxyOptions
				{
					[MarshalAs(UnmanagedType.U4)]
					public int Flags;

					[MarshalAs(UnmanagedType.U4)]
					public int AutoDetectFlags;

					public string AutoConfigUrl;

					public IntPtr Reserved;

					[MarshalAs(UnmanagedType.U4)]
					public int AutoLogonPolicy;

					public bool AutoLogonIfChallenged;
				}

				[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
				public struct ProxyInfo
				{
					[MarshalAs(UnmanagedType.U4)]
					public int AccessType;

					public IntPtr Proxy;

					public IntPtr ProxyBypass;
				}

				[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
				public struct IeProxyConfig
				{
					public bool AutoDetect;

					public IntPtr AutoConfigUrl;

					public IntPtr Proxy;

					public IntPtr ProxyBypass;
				}

				[DllImport("winhttp.dll", EntryPoint = "WinHttpCheckPlatform", CharSet = CharSet.Unicode, SetLastError = true)]
				public static extern bool WinHttpCheckPlatform();

				[DllImport("winhttp.dll", EntryPoint = "WinHttpOpen", CharSet = CharSet.Unicode, SetLastError = true)]
				public static extern IntPtr WinHttpOpen(string userAgent, int accessType, string proxyName, string proxyBypass, int flags);

				[DllImport("winhttp.dll", EntryPoint = "WinHttpGetProxyForUrl", CharSet = CharSet.Unicode, SetLastError = true)]
				public static extern bool WinHttpGetProxyForUrl(IntPtr session, string url, ref AutoProxyOptions options, ref ProxyInfo proxyInfo);

				[DllImport("winhttp.dll", EntryPoint = "WinHttpGetIEProxyConfigForCurrentUser", CharSet = CharSet.Unicode, SetLastError = true)]
				public static extern bool WinHttpGetIEProxyConfigForCurrentUser(ref IeProxyConfig config);

				[DllImport("winhttp.dll", EntryPoint = "WinHttpCloseHandle", CharSet = CharSet.Unicode, SetLastError = true)]
				public static extern bool WinHttpCloseHandle(IntPtr handle);

				[DllImport("wininet.dll", EntryPoint = "InternetCheckConnection", SetLastError = true)]
				public static extern bool InternetCheckConnection(string url, int flags, int reserved);
			}

			/// <summary>
			/// A proxy that sends through the inner one, or finds its proxy by automatic
			/// detection or a configuration script; settings that can change are read again once
			/// the interval has passed.
			/// </summary>
			public AutoWebProxy(IWebProxy innerProxy, bool autoDetect, Uri autoConfigUrl, TimeSpan refreshInterval)
			{
				this.innerProxy = innerProxy;
				this.autoDetect = autoDetect;
				this.autoConfigUrl = autoConfigUrl;
				this.refreshInterval = refreshInterval;
				// TimeSpan.MaxValue marks a proxy that never reloads; lastRefresh then gets
				// DateTime.MaxValue, which RefreshIfExpired checks before it subtracts.
				this.lastRefresh = (refreshInterval == TimeSpan.MaxValue) ? DateTime.MaxValue : DateTime.Now;
			}

			private DateTime lastRefresh;

			private TimeSpan refreshInterval;

			private bool autoDetect;

			private Uri autoConfigUrl;

			private IWebProxy innerProxy;

			public Uri GetProxy(Uri destination)
			{
				RefreshIfExpired();
				// Without WinHTTP no automatic lookup is possible, so the inner proxy answers even
				// when detection or a script was requested.
				if (!IsWinHttpAvailable())
				{
					return innerProxy.GetProxy(destination);
				}
				if (!autoDetect && autoConfigUrl == null)
				{
					return innerProxy.GetProxy(destination);
				}
				return GetAutoProxy(destination);
			}

			public bool IsBypassed(Uri host)
			{
				RefreshIfExpired();
				if (!autoDetect && autoConfigUrl == null)
				{
					return innerProxy.IsBypassed(host);
				}
				// With detection or a script on, no host is reported bypassed, so every
				// destination goes to GetProxy to be decided.
				return false;
			}

			public ICredentials Credentials
			{
				get
				{
					return innerProxy.Credentials;
				}
				set
				{
					innerProxy.Credentials = value;
				}
			}

			/// <summary>
			/// Example with a one-minute interval: a call 30 seconds after the last refresh does
			/// nothing, while a call 65 seconds after reloads through LoadCurrentSettings and
			/// copies the detection flag, script address and inner proxy into this instance.
			/// </summary>
			private void RefreshIfExpired()
			{
				if (lastRefresh != DateTime.MaxValue)
				{
					TimeSpan elapsed = DateTime.Now - lastRefresh;
					if (elapsed > refreshInterval)
					{
						try
						{
							AutoWebProxy current = (AutoWebProxy)LoadCurrentSettings();
							if (current != null)
							{
								// The Credentials setter writes through to innerProxy, so this
								// hands the current credentials to the new inner proxy before it
								// replaces the old one.
								current.Credentials = Credentials;
								autoDetect = current.autoDetect;
								autoConfigUrl = current.autoConfigUrl;
								innerProxy = current.innerProxy;
							}
						}
						catch (Exception)
						{
						}
						// Set even after a failed or empty reload, so a failure is not retried
						// until another interval has passed.
						lastRefresh = DateTime.Now;
					}
				}
			}

			/// <summary>
			/// Returns the destination unchanged when the session cannot be opened or WinHTTP
			/// reports failure; a script address, when set, takes precedence over automatic
			/// detection.
			/// </summary>
			private Uri GetAutoProxy(Uri destination)
			{
				WinHttpNative.AutoProxyOptions options = default(WinHttpNative.AutoProxyOptions);
				WinHttpNative.ProxyInfo proxyInfo = default(WinHttpNative.ProxyInfo);
				string proxyList = null;
				Uri result = destination;
				IntPtr session = WinHttpNative.WinHttpOpen("WinHTTP.NET Client", 0, null, null, 0);
				if (session == IntPtr.Zero)
				{
					return result;
				}
				if (autoConfigUrl != null)
				{
					options.Flags = 2;
					options.AutoConfigUrl = autoConfigUrl.ToString();
				}
				else
				{
					options.Flags = 1;
					options.AutoDetectFlags = 3;
				}
				options.AutoLogonIfChallenged = false;
				bool retry;
				// The first try runs without automatic logon; on the one error code checked below
				// it runs a second time with AutoLogonIfChallenged set, and any other failure ends
				// the loop.
				do
				{
					retry = false;
					if (WinHttpNative.WinHttpGetProxyForUrl(session, destination.ToString(), ref options, ref proxyInfo))
					{
						if (proxyInfo.Proxy != IntPtr.Zero)
						{
							proxyList = Marshal.PtrToStringUni(proxyInfo.Proxy);
							Marshal.FreeHGlobal(proxyInfo.Proxy);
						}
						if (proxyInfo.ProxyBypass != IntPtr.Zero)
						{
							Marshal.PtrToStringUni(proxyInfo.ProxyBypass);
							Marshal.FreeHGlobal(proxyInfo.ProxyBypass);
						}
						if (proxyList != null)
						{
							string[] proxies = proxyList.Split(new char[] { ';' });
							string chosen = NormalizeProxyAddress(proxies[0]);
							if (proxies.Length > 1)
							{
								for (int i = 0; i < proxies.Length; i++)
								{
									string candidate = NormalizeProxyAddress(proxies[i]);
									if (CanConnect(candidate))
									{
										chosen = candidate;
										break;
									}
								}
							}
							// An entry that is not a valid URI leaves the result as the
							// destination itself.
							try
							{
								result = new Uri(chosen);
							}
							catch (UriFormatException)
							{
							}
						}
						else
						{
							result = innerProxy.GetProxy(destination);
						}
					}
					else
					{
						int error = Marshal.GetLastWin32Error();
						if (error == 12015 && !options.AutoLogonIfChallenged)
						{
							options.AutoLogonIfChallenged = true;
							retry = true;
						}
					}
				}
				while (retry);
				if (session != IntPtr.Zero)
				{
					WinHttpNative.WinHttpCloseHandle(session);
				}
				return result;
			}

			/// <summary>
			/// Any exception from loading or calling winhttp.dll, as on a system without it, counts
			/// as not available.
			/// </summary>
			internal static bool IsWinHttpAvailable()
			{
				try
				{
					return WinHttpNative.WinHttpCheckPlatform();
				}
				catch
				{
					return false;
				}
			}

			internal static Uri ParseProxyUri(string address)
			{
				if (address == null)
				{
					return null;
				}
				if (address.IndexOf("://") == -1)
				{
					address = "http://" + address;
				}
				return new Uri(address);
			}

			private static string NormalizeProxyAddress(string address)
			{
				if (!address.ToLower(CultureInfo.InvariantCulture).StartsWith("http://"))
				{
					if (address.StartsWith("//"))
					{
						address = "http://" + address.Substring(1);
					}
					else
					{
						address = "http://" + address;
					}
				}
				return address;
			}

			private static bool CanConnect(string url)
			{
				try
				{
					if (WinHttpNative.InternetCheckConnection(url, 0, 0))
					{
						return true;
					}
				}
				catch
				{
				}
				return false;
			}
		}

		/// <summary>
		/// Makes the proxy settings the program's: direct, the system's own settings, or a
		/// given proxy address; the user and password, when given, are its credentials.
		/// </summary>
		public static void Apply(string mode, string address, string userName, string password)
		{
			setting1 = mode;
			setting2 = address;
			setting3 = userName;
			setting4 = password;
			// The fields are set first because LoadCurrentSettings reads them, both now and on
			// each later refresh of the proxy it returns.
			WebRequest.DefaultWebProxy = LoadCurrentSettings();
		}

		/// <summary>
		/// The proxy that the applied settings describe. The system's settings come from WinHTTP
		/// where it exists and are read again every minute; elsewhere from the runtime.
		/// </summary>
		private static IWebProxy LoadCurrentSettings()
		{
			AutoWebProxy proxy;
			// The mode is compared with two strings from the resource table; any other mode, null
			// included, takes the system's settings.
			if (setting1 == Resources2.StringTable.GetString(21817))
			{
				proxy = new AutoWebProxy(new AutoWebProxy.DirectWebProxy(), false, null, TimeSpan.MaxValue);
			}
			else if (setting1 == Resources2.StringTable.GetString(41053))
			{
				// A given proxy without an address is no address (ParseProxyUri's null), so the
				// requests go direct.
				proxy = new AutoWebProxy(new WebProxy(AutoWebProxy.ParseProxyUri((setting2.Length == 0) ? null : setting2)), false, null, TimeSpan.MaxValue);
			}
			else
			{
				AutoWebProxy.WinHttpNative.IeProxyConfig config = new AutoWebProxy.WinHttpNative.IeProxyConfig();
				// A server address becomes a fixed inner WebProxy, and otherwise the inner proxy
				// is a direct one; the detection flag and script address go to the AutoWebProxy
				// itself.
				if (AutoWebProxy.IsWinHttpAvailable() && AutoWebProxy.WinHttpNative.WinHttpGetIEProxyConfigForCurrentUser(ref config))
				{
					string server = (config.Proxy != IntPtr.Zero) ? Marshal.PtrToStringUni(config.Proxy) : null;
					string script = (config.AutoConfigUrl != IntPtr.Zero) ? Marshal.PtrToStringUni(config.AutoConfigUrl) : null;
					IWebProxy inner = (server != null) ? (IWebProxy)new WebProxy(AutoWebProxy.ParseProxyUri(server)) : new AutoWebProxy.DirectWebProxy();
					proxy = new AutoWebProxy(inner, config.AutoDetect, (script != null) ? new Uri(script) : null, TimeSpan.FromMinutes(1));
				}
				else
				{
					// Used when WinHTTP is missing or reading the user's settings fails; the
					// runtime's system proxy is never reloaded.
					proxy = new AutoWebProxy(WebRequest.GetSystemWebProxy(), false, null, TimeSpan.MaxValue);
				}
			}
			// A missing or empty user name means the default credentials; otherwise the user name
			// and password form a NetworkCredential.
			proxy.Credentials = ((setting3 != null) && (setting3.Length > 0)) ? (ICredentials)new NetworkCredential(setting3, setting4) : CredentialCache.DefaultCredentials;
			return proxy;
		}

		private static string setting1;

		private static string setting2;

		private static string setting3;

		private static string setting4;
	}
}
