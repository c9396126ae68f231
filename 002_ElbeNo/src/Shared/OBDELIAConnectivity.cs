/*
 * Reports whether the device currently has a network connection, using the Connectivity plugin.
 */
using Plugin.Connectivity;
using ElbeNo.Android;

namespace ElbeNo.Shared
{
	public class OBDELIAConnectivity
	{
		public OBDELIAConnectivity()
		{
		}

		public static bool IsNetworkConencted(){
			return CrossConnectivity.Current.IsConnected;
		}
    }
}
