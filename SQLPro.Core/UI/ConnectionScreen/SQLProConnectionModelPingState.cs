/*
 * Lists ping outcomes for a connection: unknown, in progress, success, or one of two errors.
 * Unknown is the zero default.
 */
namespace SQLPro.Core.UI.ConnectionScreen
{
	public enum SQLProConnectionModelPingState
	{
		SQLProConnectionModelPingStateUnknown,
		SQLProConnectionModelPingStatePinging,
		SQLProConnectionModelPingStateSuccess,
		SQLProConnectionModelPingStateErrorNoIP,
		SQLProConnectionModelPingStateErrorPortTimeout
	}
}
