/*
 * Check frequencies, numbered upward from zero, where zero means at startup.
 */
namespace telmeren.Updater
{
	public enum UpdateIntervals
	{
		AtStartUp = 0,
		Day,
		Week,
		Month
	}
}
