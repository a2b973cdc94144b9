using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using SeltaDex.LCA;
using SeltaDex.UIWidgets;

namespace SeltaDex.Utilities
{
    public static partial class ResourceCollection
    {
        public static string ResourceFile = "";
        public static string ResourceDir = "";
        
        public static Dictionary<string,string> Types;
        public static Dictionary<string, string> SubTypes;

        public static Dictionary<string, string> Countries;

        public static Dictionary<string, string> Domains;

        public static Dictionary<string, string> DataSource;

        public static List<LCAProfile> Resources;

        public static List<string> Classes;

        public static string CollectionError = "";

        // number of days that the resource profiles are updated from seltadex server
        public static int DatabaseUpdatePeriod = 14; 

        static ResourceCollection()
        {
            LoadingForm form = new LoadingForm("Loading SeltaDex Database...");
            
            try
            {
                form.Show();

                GetResourceFile();
                GetResources();
                GenerateClasses();

                form.Close();
            }
            catch (Exception ex)
            {
                CollectionError = ex.Message;
                form.Close();
            }

        }

        public static void GetResourceFile()
        {
            // Specifies paths to resource library.
            // Installs resource library if non found in appdata.

            // Get Appdata Roaming folder
            ResourceDir = Environment.ExpandEnvironmentVariables("%Appdata%") + ("\\SeltaDex");
            ResourceFile = ResourceDir + "\\resource_dump.json";

            if (!File.Exists(ResourceFile))
            {
                // if no file exists in Appdata copy the one installed beside the plugin
                if (!File.Exists(ResourceFile))
                {
                    LoadingForm form = new LoadingForm("Installing SeltaDex Database...");
                    form.Show();

                    Directory.CreateDirectory(ResourceDir);
                    Guid guid = new SeltaDexInfo().Id;
                    File.Copy(Path.GetDirectoryName(Grasshopper.Instances.ComponentServer.FindAssembly(guid).Location) + "\\resource_dump.json", ResourceFile);

                    form.Close();
                }
            }
        }

        public static void GenerateClasses()
        {
            // Generates a list of valid classes

            Classes = new List<string>
            {
                "OTHER","FOUNDATION","EXTERNAL WALL","SLAB","COLUMN","BEAM","INTERNAL WALL","ROOF","STAIRS","DOOR","WINDOW","COVERING","FINISH","SITE","EARTH_CUT","EARTH_REUSE","EARTH_FILL","GEOTECHNICAL","CONSTRUCTION","INFRA_SYSTEM","SURFACES","PAVINGS","INFRA_SITE"
            };
        }

        public static void UpdateMaterials(ref string msg, bool force_update = false)
        {
            // Updates resources in local app data materials if no corresponding app data file
            // requires login

            // Check if resource_dump.json exists in appdata
            GetResourceFile();
            LoadingForm form = null;

            try
            {
                if (force_update ||  (DateTime.Now - File.GetLastWriteTime(ResourceFile)).TotalDays > DatabaseUpdatePeriod)
                {
                    form = new LoadingForm();

                    // Ensures active user was established during login
                    if (Server.ActiveUser == null || Server.ActiveUser.ExpiredDateTime < DateTime.Now)
                    {
                        form = new LoadingForm("Log in required...");
                        form.Show();
                        Thread.Sleep(1000);
                        form.Close();
                        return;
                    }
                    
                    form = new LoadingForm("Updating SeltaDex Database...");
                    form.Show();

                    string appDataDump = Environment.ExpandEnvironmentVariables("%Appdata%") + ("\\SeltaDex\\resource_dump.json");

                    // Writes latest resources to file, and saves to Appdata
                    Server.API.UpdateResourceLibrary(ResourceFile, appDataDump, Server.SecurityToken);
                    
                    Thread.Sleep(1000);
                    form.Close();
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                form?.Close();
            }
        }
    }
}
