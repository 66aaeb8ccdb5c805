/*
 * Severity for Logger.Log, where Warning and Error pick Unity's matching console calls.
 */
namespace TORTELIX.Utils
{
	public enum LogMode
	{
		Normal,
		Warning,
		Error
	}
}
