using System;
using System.Windows.Forms;
using System.Security;
using System.Runtime.InteropServices;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace LorreTro.Manager.Tools
{
	public static class Utils
	{
		public static bool isServerCore()
		{

			ManagementScope oMs = new ManagementScope();
			// create object query
			ObjectQuery oQuery = new ObjectQuery( "SELECT OperatingSystemSKU FROM Win32_OperatingSystem" );
			//create object search with this scope and the query object
			ManagementObjectSearcher searcher = new ManagementObjectSearcher( oMs, oQuery );
			using( searcher )
			{
				using( ManagementObjectCollection oReturnCollection = searcher.Get() )
				{
					// loop through
					foreach( ManagementObject oItem in oReturnCollection )
					{
						using( oItem )
						{
							// The cast requires the property to come back as a boxed UInt32; a
							// null or other type throws here.
							UInt32 sku = (UInt32) oItem.GetPropertyValue( "OperatingSystemSKU" );
							// Only SKU values 12, 13, 14 and 42 count as server core; the first
							// matching instance returns true, and any other value falls through to
							// false.
							if( ( sku > 11 && sku < 15 ) || sku == 42 )
								return true;
						}
					}
					return false;
				}
			}
		}

		/// <summary>
		/// Converts the string to the secure string.
		/// </summary>
		/// <param name="input">The string.</param>
		/// <returns></returns>
		public static SecureString StringToSecureString( String input )
		{
			if( input == null )
				return null;

			SecureString result = new SecureString();

			char[] array = input.ToCharArray( 0, input.Length );
			foreach( char ch in array )
				result.AppendChar( ch );

			return result;
		}

		/// <summary>
		/// Converts secure string to the string.
		/// </summary>
		/// <param name="input">The input secure string.</param>
		/// <returns></returns>
		public static String SecureStringToString( SecureString input )
		{
			if( input == null )
				return null;

			IntPtr ptr = Marshal.SecureStringToBSTR( input );
			String result = Marshal.PtrToStringBSTR( ptr );
			// The unmanaged BSTR copy is zeroed before it is freed, but the returned value is an
			// ordinary managed string holding the plain text.
			Marshal.ZeroFreeBSTR( ptr );

			return result;
		}

		public static void GetDomainAndUserName( string login, out string domainName, out string userName )
		{

			domainName = null;
			userName = login;

			// For null or empty input the domain stays null and the user name is the input
			// unchanged.
			if( string.IsNullOrEmpty( login ) )
				return;

			// The backslash form is checked first, so "A\b@c" gives domain "A" and user "b@c";
			// "bob@corp" gives domain "corp" and user "bob".
			int pos = userName.IndexOf( '\\' );
			if( pos != -1 )
			{
				domainName = userName.Substring( 0, pos );
				userName = userName.Substring( pos + 1 );
				return;
			}
			pos = userName.IndexOf( '@' );
			if( pos != -1 )
			{
				domainName = userName.Substring( pos + 1 );
				userName = userName.Substring( 0, pos );
			}
		}

		/// <summary>
		/// Shows the 'Select the user' dialog.
		/// </summary>
		/// <param name="parentControl">The parent control.</param>
		/// <returns>null - if dialog is canceled; otherwise DomainName\AccountName</returns>
		public static string ShowSelectAccountDialog( Control parentControl )
		{
			string domainName;
			string accountName;

			if( ObjectPickerWrapper.SelectSingleAccountDialog( parentControl, out domainName, out accountName ) )
			{
				return domainName + "\\" + accountName;
			}
			return null;
		}

		/// <summary>
		///  Determines whether the server is localhost.
		/// </summary>
		/// <param name="machineName">Name of the machine.</param>
		/// <returns>
		///  	<c>true</c> if the server is localhost; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsLocalMachineName( string machineName )
		{
			String hostName = Dns.GetHostName();

			// Empty, "." and name matches are decided without any DNS lookup for the given name.
			if( String.IsNullOrEmpty( machineName ) || machineName == "." || String.Equals( hostName, machineName, StringComparison.OrdinalIgnoreCase ) || String.Equals( machineName, Environment.MachineName, StringComparison.OrdinalIgnoreCase ) || String.Equals( machineName, GetLocalhostFQDN(), StringComparison.OrdinalIgnoreCase ) )
			{
				return true;
			}

			// This lookup is outside the try block, so a failure to resolve the local host name
			// propagates to the caller.
			IPAddress[] localAddresses = Dns.GetHostAddresses( hostName );

			bool connectedToLocalMachine = false;

			try
			{
				IPAddress[] remoteAddresses = Dns.GetHostAddresses( machineName );
				foreach( IPAddress remoteAddress in remoteAddresses )
				{
					// A name that resolves to any loopback address counts as local even if it
					// matches no local interface address.
					if( IPAddress.IsLoopback( remoteAddress ) )
					{
						connectedToLocalMachine = true;
						break;
					}
					foreach( IPAddress localAddress in localAddresses )
					{
						if( remoteAddress.Equals( localAddress ) )
						{
							connectedToLocalMachine = true;
							break;
						}
					}
					if( connectedToLocalMachine )
						break;
				}
			}
			catch( SocketException )
			{
				// ignore socket exceptions for non-existing remote machine names
			}

			return connectedToLocalMachine;
		}

		public static string GetLocalhostFQDN()
		{
			IPGlobalProperties ipProperties = IPGlobalProperties.GetIPGlobalProperties();
			// When the machine has no domain, this yields the host name followed by a trailing
			// dot.
			return String.Format( "{0}.{1}", ipProperties.HostName, ipProperties.DomainName );
		}
	}
}
