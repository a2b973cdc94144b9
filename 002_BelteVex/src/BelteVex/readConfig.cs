/*
 * Reads one appSettings value from an app.config file in the executing assembly's folder and
 * returns an empty string on any failure.
 */
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace SeltaDex
{
    public static class readConfig
    {
        public static string getConfigByKey(string key)
        {
            try
            {
                string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string filePath = directory + @"\app.config";

                ExeConfigurationFileMap map = new ExeConfigurationFileMap();
                map.ExeConfigFilename = filePath;


                Configuration _config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
                // A missing key makes the indexer return null, so reading Value throws and the
                // catch below returns an empty string.
                return _config.AppSettings.Settings[key].Value;
            }
            catch
            {
                return "";
            }
        }
    }
}
