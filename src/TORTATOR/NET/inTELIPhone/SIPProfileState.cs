/*
 * Gives the registration states of a SIP profile, with a separate error state and a fixed COM
 * Guid.
 */
using System;
using System.Runtime.InteropServices;

namespace TORTATOR.NET.inTELIPhone
{
	[Guid("109F70FC-415E-4F66-B3FB-B53E2D0A0249")]
	public enum SIPProfileState
	{
		Unregistered = 0,
		Registered = 1,
		RegistrationError = 2
	}
}
