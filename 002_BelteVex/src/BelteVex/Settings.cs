/*
 * Holds an account name and password as plain settable strings; the attributes group both under
 * one category and make Name the default property for property-grid editors.
 */
using System.ComponentModel;

namespace SeltaDex
{
    [DefaultProperty("Name")]
    public class Settings
    {
        private string _name;
        private string _password;

        [Category("Northwind Account"), Description("Name")]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [Category("Northwind Account"), Description("Password")]
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
    }
}
