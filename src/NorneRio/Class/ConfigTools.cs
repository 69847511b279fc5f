/*
 * Stores string settings as key/value pairs in a config.xml under the user's local application
 * data folder, laid out as a configuration element holding an appSettings element of add entries.
 * One lazily created instance is shared by all callers. GetValue and SetValue each rebuild the
 * path, create the folder and a skeleton file when missing, and then load the whole file again, so
 * no XML is kept between calls. SetValue saves the entire file back after every change.
 */
using System;
using System.Xml;
using System.IO;

namespace NorneRio.Class
{
    class ConfigTools
    {
        //单例模式
        private static ConfigTools instance = null;
        private static readonly object syncLock = new object();
        
        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops two threads that both passed the outer test from each building an
        /// instance.
        /// </summary>
        public static ConfigTools GetInstance()
        {
            if (instance == null)
            {
                lock (syncLock)
                {
                    if (instance == null)
                    {
                        instance = new ConfigTools();
                    }
                }
            }     

            return instance;
        }

        /// <summary>
        /// Private, so the only way to get an object is GetInstance.
        /// </summary>
        private ConfigTools() { }


        #region -- 读取配置项 --

        public String GetValue(String key )
        {
            String dir = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)+ @"\" + "NorneRio\\Config" ;
            // The folder is created first because XmlDocument.Save cannot write into a directory
            // that does not exist.
            if ( ! Directory.Exists(dir) ) {
                Directory.CreateDirectory(dir);
            }
            dir = dir + @"\" + "config.xml";

            // A missing file is seeded with an empty appSettings element, so the Load and the
            // appSettings lookup below have a node to find.
            if ( ! File.Exists(dir) )
            {       
                XmlDocument doc = new XmlDocument();

                //写入<?xml version="1.0" encoding="utf-8" ?>
                XmlNode node = doc.CreateXmlDeclaration("1.0", "utf-8", "");
                doc.AppendChild(node);

                //写入<configuration><appSettings></appSettings></configuration>
                XmlNode nodeConfig = doc.CreateElement("configuration");
                doc.AppendChild(nodeConfig);
                XmlNode nodeAppSettings = doc.CreateElement("appSettings");
                nodeConfig.AppendChild(nodeAppSettings);

                //保存
                doc.Save(dir);
            }

            // Returns an empty string when no add element matches, so callers cannot tell a
            // missing key from one stored with an empty value.
            String value = "";

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.Load(dir);

            // The key is placed between single quotes in the XPath, so it matches an add element
            // whose key attribute equals it exactly.
            var xn = (XmlElement)xmldoc.SelectSingleNode("//appSettings").SelectSingleNode("//add[@key='" + key + "']");
            if (xn != null)
                value = xn.GetAttribute("value");

            return value;
        }

        #endregion

        #region -- 写入配置项 --

        public void SetValue(String key , String value)
        {
            String dir = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\" + "NorneRio\\Config";
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            dir = dir + @"\" + "config.xml";
            
            if ( ! File.Exists(dir) )
            {
                XmlDocument doc = new XmlDocument();

                //写入<?xml version="1.0" encoding="utf-8" ?>
                XmlNode node = doc.CreateXmlDeclaration("1.0", "utf-8", "");
                doc.AppendChild(node);

                //写入<configuration><appSettings></appSettings></configuration>
                XmlNode nodeConfig = doc.CreateElement("configuration");
                doc.AppendChild(nodeConfig);
                XmlNode nodeAppSettings = doc.CreateElement("appSettings");
                nodeConfig.AppendChild(nodeAppSettings);
                
                //保存
                doc.Save(dir);
            }

            //读取xml文件
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.Load(dir);

            //添加或更新结点
            XmlNode xn = xmldoc.SelectSingleNode("//appSettings");
            // When the key already exists, only its value attribute is overwritten, so repeated
            // calls never create duplicates. Otherwise a new add element is appended at the end of
            // appSettings.
            var addElem = (XmlElement)xn.SelectSingleNode("//add[@key='" + key + "']");
            if (addElem != null)
            {
                addElem.SetAttribute("value", value);
            }
            else
            {
                XmlElement xe2 = xmldoc.CreateElement("add");   //创建节点
                xe2.SetAttribute("key", key);
                xe2.SetAttribute("value", value);
                xn.AppendChild(xe2);                         //添加到<appSettings>节点中
            }

            //保存
            xmldoc.Save(dir);
        }

        #endregion
    }
}
