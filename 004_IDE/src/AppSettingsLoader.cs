/*
 * Reads and writes single settings stored as child elements of the app-settings root in
 * app_settings.config beside the executable. Each call reloads the file, so a value written by
 * SetProperty is seen by the next GetProperty. The null XmlResolver turns off resolution of
 * external resources, and Load throws if the file is absent.
 */
using System;
using System.Windows.Forms;
using System.Xml;

namespace IDE
{
    public class AppSettingsLoader
    {
        #region APP setting manipulate

        public static String GetProperty(String propertyName)
        {
            //load xml
            String configfilePath = Application.StartupPath + "\\app_settings.config";
            
            XmlDocument xdoc = new XmlDocument();
            xdoc.XmlResolver = null;
            xdoc.Load(configfilePath);

            // The name becomes one XPath step, so only a direct child of the root is matched. A
            // missing element yields an empty string rather than null, and callers compare that
            // string.
            XmlNode node = xdoc.SelectSingleNode(String.Format("/app-settings/{0}", propertyName));
            if (node != null)
            {
                IDEGlobal.DebugOutput(String.Format("app_settings : Get Node [{0}] Value [{1}]", propertyName,node.InnerText));
                return node.InnerText;
            }
            else
            {
                IDEGlobal.DebugOutput(String.Format("app_settings : Node [{0}] is null", propertyName));
                return "";
            }
        }

        public static void SetProperty(String propertyName, String propertyValue)
        {
            //load xml
            String configfilePath = Application.StartupPath + "\\app_settings.config";

            XmlDocument xdoc = new XmlDocument();
            xdoc.XmlResolver = null;
            xdoc.Load(configfilePath);
            //modify setting
            XmlNode node = xdoc.SelectSingleNode(String.Format("/app-settings/{0}", propertyName));
            // A missing setting is appended as the last child of the root before its text is set,
            // and then the whole document is saved back.
            if (node == null)
            {
                XmlNode newNode = xdoc.CreateElement(String.Format("{0}", propertyName));
                XmlNode rootNode = xdoc.SelectSingleNode("app-settings");
                rootNode.InsertAfter(newNode, rootNode.LastChild);
                node = newNode;
            }
            node.InnerText = propertyValue; ;
            //save xml
            xdoc.Save(configfilePath);
            IDEGlobal.DebugOutput(String.Format("app_settings : Set Node [{0}] Value [{1}]", propertyName, propertyValue));

        }
        #endregion
    }
}
