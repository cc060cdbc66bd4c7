using System.Management;

namespace SOLRELIO.Common
{
	/// <summary>
	/// Connection settings and scopes for WMI queries.
	/// </summary>
	public class ProcessConnection
	{
		/// <summary>
		/// Connection options that impersonate the caller, with privileges enabled.
		/// </summary>
		public static ConnectionOptions ProcessConnectionOptions()
		{
			ConnectionOptions options = new ConnectionOptions();
			options.Impersonation = ImpersonationLevel.Impersonate;
			options.Authentication = AuthenticationLevel.Default;
			options.EnablePrivileges = true;
			return options;
		}

		/// <summary>
		/// Connects to the WMI namespace <paramref name="path"/> of the machine <paramref name="machineName"/>.
		/// </summary>
		public static ManagementScope ConnectionScope(string machineName, ConnectionOptions options, string path)
		{
			ManagementScope connectScope = new ManagementScope();
			// The namespace path must begin with a backslash; machine "srv" and path "\root\cimv2"
			// give "\\srv\root\cimv2".
			connectScope.Path = new ManagementPath(@"\\" + machineName + path);
			connectScope.Options = options;
			// Connecting here makes an unreachable machine or namespace throw from this method,
			// not at the first query.
			connectScope.Connect();
			return connectScope;
		}
	}
}
