/*
 * Keeps a set of settings in an XML file under Global.ConfigDirectory: a subclass supplies
 * readValues and storeValues, and this base class loads the file in its constructor and writes it
 * back through SaveData. Each setting is an item element whose type attribute holds its key and
 * whose text holds its value, and readValue and storeValue read and write that same shape.
 * CreateDocument builds the whole document from storeValues for both SaveData and ToString, so the
 * saved file and the string form match. The only state is the file path, set in the constructors.
 */
using System;
using System.IO;
using System.Xml;
using Lantalix.Util.Logging;

namespace Lantalix.Common
{
    public abstract class ConfigData
    {
        private string configFilePath;

        // called for reading the file and setting back all its configuration properties
        protected abstract bool readValues(XmlNode root);

        // called for storing back all configuration properties
        protected abstract void storeValues(XmlDocument doc, XmlElement root);

        /// <summary>
        /// readValues is called from inside this base constructor, before the subclass constructor
        /// body has run, so it can rely only on subclass fields set by initializers.
        /// </summary>
        public ConfigData(string configFile, bool autoSave)
        {
            configFilePath = string.Format(@"{0}\{1}", Global.ConfigDirectory, configFile);
            LoadData(autoSave);
        }

        /// <summary>
        /// Copies settings between files: loads 'from' without auto-save, then repoints the path at
        /// 'to' and saves, so any later SaveData on this object also writes to 'to'.
        /// </summary>
        public ConfigData(string from, string to)
        {
            configFilePath = string.Format(@"{0}\{1}", Global.ConfigDirectory, from);

            LoadData(false);
            
            configFilePath = string.Format(@"{0}\{1}", Global.ConfigDirectory, to);

            SaveData();
        }
        
        private void LoadData(bool autoSave)
        {
            try
            {
                XmlNode root = null;

                if (File.Exists(configFilePath))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(configFilePath);

                    root = doc.DocumentElement;
                }

                // A missing file passes a null root, which readValue treats as every key missing;
                // when readValues reports false and autoSave is set, the defaults it filled in are
                // written out at once. A load or parse error jumps to the catch and is only
                // logged.
                if (!readValues(root) && autoSave)
                {
                    SaveData();
                }
            }

            catch (Exception ex)
            {
                LoggerService.Logger.Log(Category.CONFIG, ex, @"Config Read Error, could not load data from " + configFilePath, true);
            }
        }

        /// <summary>
        /// Example: for topic "Volume", the element &lt;item type="Volume"&gt;5&lt;/item&gt; and T
        /// int, value becomes 5 and true is returned; a missing item or text that fails to convert
        /// sets value to defaultValue and returns false.
        /// </summary>
        protected bool readValue<T>(XmlNode root, string topic, ref T value, T defaultValue)
        {
            var isValueAvailable = root?.SelectSingleNode("item[@type='" + topic + "']") != null;

            if (isValueAvailable)
            {
                try
                {
                    if (typeof(T).IsEnum)
                    {
                        value = (T)Enum.Parse(typeof(T), root.SelectSingleNode("item[@type='" + topic + "']").InnerText);
                    }

                    else if (typeof(T).FullName == typeof(System.Guid).FullName)
                    {
                        value = (T) Convert.ChangeType(new Guid(root.SelectSingleNode("item[@type='" + topic + "']").InnerText), typeof(Guid)) ;
                    }

                    else
                    {
                        value = (T)Convert.ChangeType(root.SelectSingleNode("item[@type='" + topic + "']").InnerText, typeof(T));
                    }
                }

                catch (Exception ex)
                {
                    LoggerService.Logger.Log(Category.CONFIG, ex, "Config Read Error, could not load data for key " + topic, true);
                    isValueAvailable = false;
                }
            }

            if (!isValueAvailable)
            {
                value = defaultValue;
            }

            return isValueAvailable;
        }

        protected void storeValue(XmlDocument doc, XmlNode root, string topic, object value)
        {
            XmlElement xElmItem = doc.CreateElement("item");

            XmlAttribute xAttrType = doc.CreateAttribute("type");
            xAttrType.Value = topic;
            xElmItem.Attributes.Append(xAttrType);

            // value must not be null, since ToString is called on it.
            xElmItem.InnerText = value.ToString();
            root.AppendChild(xElmItem);
        }


        public bool SaveData()
        {
            bool ret = false;

            var xdoc = CreateDocument();

            try
            {
                xdoc.Save(configFilePath);
                ret = true;
            }

            catch (Exception ex)
            {
                LoggerService.Logger.Log(Category.CONFIG, ex, @"Config Save Error, could not save to " + configFilePath, true);
                ret = false;
            }

            return ret;
        }



        public override string ToString()
        {
            var xdoc = CreateDocument();

            return xdoc.OuterXml;
        }

        private XmlDocument CreateDocument()
        {
            XmlDocument xdoc = new XmlDocument();

            // Write down the XML declaration
            XmlProcessingInstruction xmldecl;

            xmldecl = xdoc.CreateProcessingInstruction("xml", @"version='1.0'  encoding='utf-8'");
            xdoc.AppendChild(xmldecl);

            XmlElement root = xdoc.CreateElement("iqmp");
            xdoc.AppendChild(root);

            storeValues(xdoc, root);

            return xdoc;
        }
    }
}
