namespace SQLPro.Core.UI.ConnectionScreen
{
	public enum SQLProConnectionModelPingState
	{
		SQLProConnectionModelPingStateUnknown,
		SQLProConnectionModelPingStateSuccess,
		SQLProConnectionModelPingStateErrorNoIP,
		SQLProConnectionModelPingStateErrorPortTimeout
	}
}
