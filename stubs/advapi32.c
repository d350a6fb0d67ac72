/* Stand-in for the Windows logon (LogonUser of advapi32.dll), which these machines lack: it refuses
   an empty user or password, and otherwise logs on as the current process's user, whose user id is
   the token (Mono's WindowsIdentity on Linux takes a token as a user id). */
#include <stdint.h>
#include <unistd.h>

int LogonUser(const char *user, const char *domain, const char *password, int logonType, int logonProvider, void **token)
{
	if (user == 0 || *user == 0 || password == 0 || *password == 0)
	{
		return 0;
	}

	*token = (void *) (intptr_t) getuid();
	return 1;
}
