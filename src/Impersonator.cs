namespace Alromex.WebParts
{
	using System;
	using System.Runtime.InteropServices;
	using System.Security.Principal;

	public class Impersonator
	{
		private const int LOGON32_LOGON_INTERACTIVE = 2;
		private const int LOGON32_PROVIDER_DEFAULT = 0;
		private IntPtr token = IntPtr.Zero;
		private WindowsImpersonationContext context = null;	// kept while the impersonation lasts

		[DllImport("advapi32.dll", SetLastError=true)]
		private static extern bool LogonUser(string user, string domain, string password, int logonType, int logonProvider, out IntPtr token);

		// performs the logon and keeps its token
		public Impersonator(string user, string domain, string password)
		{
			if (! LogonUser(user, domain, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, out this.token))
			{
				throw new ApplicationException("Logon failed for the account " + domain + "\\" + user);
			}
		}

		// sets the impersonation context
		public void Impersonate()
		{
			this.context = new WindowsIdentity(this.token).Impersonate();
		}

		// returns to the account that was in use before
		public void Undo()
		{
			this.context.Undo();
		}
	}
}
