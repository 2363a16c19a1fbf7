/*
 * Flag values for update channels; each uses its own bit, so several combine.
 */
using System;

namespace telmeren.Updater
{
	[Flags]
	public enum Channels
	{
		Release = 1,
		Beta = 2,
		Alpha = 4
	}
}
