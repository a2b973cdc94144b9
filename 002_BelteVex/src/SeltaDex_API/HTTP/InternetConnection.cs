/*
 * Checks network reachability in two ways. One asks the Windows WinINet API whether a connection
 * is reported. The other looks up a URL by configuration key, sends an HTTP request and treats a
 * response within ten seconds as reachable.
 */
using System.Runtime.InteropServices;

namespace SeltaDex
{
    public static class InternetConnection
    {
        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetGetConnectedState(out int lpdwFlags, int dwReserved);

        public static bool ConnectMain()
        {
            int lpdwFlags;
            // The connection flags written to lpdwFlags are discarded; only the boolean result is
            // returned.
            bool connection = InternetGetConnectedState(out lpdwFlags, 0);

            return connection;
        }

        public static bool CheckForInternetConnection(string url)
        {
            System.Net.WebResponse Response = null;
            try
            {
                // The argument is a configuration key, not a URL. Any exception from the lookup,
                // the request or an error status goes to the catch block and yields false.
                System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(readConfig.getConfigByKey(url));
                request.KeepAlive = false;
                request.Timeout = 10000;
                Response = (System.Net.HttpWebResponse)request.GetResponse();
                return true;

            }
            catch
            {
                return false;
            }
            finally
            {
                if (Response != null)
                    Response.Dispose();
            }
        }
     }
}
