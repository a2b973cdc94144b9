/*
 * Holds process-wide login and API state for the plugin. The static constructor creates the user
 * and API objects, sets the interface file name, and reloads a cache file from AppData when one
 * exists. Any failure there is stored in ServerError, which CheckLogin reports later. CheckLogin
 * tests connectivity, then that stored error, then for an unexpired ActiveUser, and only then
 * refreshes the material database. EtoLogin replaces ActiveUser from a login dialog.
 */
using System;
using Grasshopper.Kernel;
using SeltaDex.UIWidgets;
using Rhino;
using System.IO;


namespace SeltaDex.Utilities
{
    public static class Server
    {
        public static User ActiveUser { get; set; }

        public static Interface API { get; set; }

        public static string ServerError = "";
        public static string SecurityToken_OBSOLETE = "YOUR_OBSOLETE_SECURITY_TOKEN";
        public static string SecurityToken = "YOUR_SECURITY_TOKEN";
        public static string OriginatingSystem = "Rhino/Grasshopper";
        public static string HelpURL = "https://help.vendor.example/en/articles/275851";
        
        static Server()
        {
            try
            {
                string cache_path = Environment.ExpandEnvironmentVariables("%Appdata%") + ("\\SeltaDex\\cache.bin");

                ActiveUser = new User();

                API = new Interface();

                CheckFilenameExists();

                // The cache is reloaded only if cache.bin already exists under %Appdata%\SeltaDex.
                if (File.Exists(cache_path))
                {
                    API.ResetCache(cache_path);
                }

            }
            catch (Exception ex)
            {
                ServerError = ex.Message;
                ErrorLogger.LogError(ex);
            }
        }

        public static void CheckFilenameExists()
        {
            Interface.Filename = "LCAGrasshopper";
        }

        public static bool CheckLogin(out string msg)
        {
            msg = "";
            
            try
            {
                if (!InternetConnection.ConnectMain())
                {
                    msg = "Check internet connection";
                    return false;
                }

                if (ServerError != "")
                {
                    msg = ServerError;
                    return false;
                }

                // A user counts as logged in only while ExpiredDateTime lies in the future.
                if ((ActiveUser != null) && ActiveUser.ExpiredDateTime > DateTime.Now)
                {
                    // Wait for resource collection
                    ResourceCollection.UpdateMaterials(ref msg, false);
                    
                    // UpdateMaterials reports failure only by writing into msg, so a non-empty msg
                    // after the call means the update failed.
                    if (msg != "")
                    {
                        return false;
                    }

                    return true;
                }

                msg = "Login action required";
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                ErrorLogger.LogError(ex);
            }

            return false;
        }

        public static void EtoLogin(GH_Component component)
        {
            try
            {
                LoginDialog dialog = new LoginDialog();

                dialog.ShowModal();

                // ActiveUser is replaced only when the dialog closes with OK; cancelling keeps the
                // previous user.
                if (dialog.Result == Eto.Forms.DialogResult.Ok)
                {
                    ActiveUser = API.ApiLogin(dialog.Username, dialog.Password);
                }
            }
            catch (Exception ex)
            {
                // The error is logged here and then rethrown to the caller.
                ErrorLogger.LogError(ex);
                throw ex;
            }

        }
    }
}
