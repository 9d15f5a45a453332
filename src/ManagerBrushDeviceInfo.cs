/*
 * Records details of a brushed device so the program can later tell that one exists.
 * SaveBrushDeviceInfo looks up flash device details by model through the native library, builds a
 * one-device XML document with a local timestamp and the product name, and saves it as
 * AndroidDeviceInfo.xml in a FlashRootPackage folder under the app data path. BrushDeviceExists
 * looks only at whether that file exists.
 */
using System;
using System.IO;
using System.Xml;

using ZALRELIN.Configuration;
using ZALRELIN.Device.Android.Broken.Interop;
using System.Diagnostics;

namespace ZALRELIN.Device.Android.Broken
{
    static class ManagerBrushDeviceInfo
    {
        /// <summary>
        /// Any nonzero lookup result, including -1 when the native call throws, returns before
        /// writing, so an earlier saved file stays as it was.
        /// </summary>
        public static void SaveBrushDeviceInfo(BrushDeviceInfo deviceInfo)
        {
            AndroidFlashDeviceInfo flashDeviceInfo = new AndroidFlashDeviceInfo();
            if (InteropBroken.WSARWGetFlashDeviceInfoByModel(deviceInfo.Model, ref flashDeviceInfo) != 0)
            {
                return;
            }

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
                xmlDoc.AppendChild(xmldecl);

                // The document has one Devices root holding a single Device element whose child
                // elements carry the native fields.
                XmlElement devicesNode = xmlDoc.CreateElement("Devices");
                xmlDoc.AppendChild(devicesNode);

                XmlElement deviceNode = xmlDoc.CreateElement("Device");
                devicesNode.AppendChild(deviceNode);
                deviceNode.AppendChild(CreateXmlElement(xmlDoc, "board_platform", flashDeviceInfo.board_platform));
                deviceNode.AppendChild(CreateXmlElement(xmlDoc, "build_dispaly_id", flashDeviceInfo.build_dispaly_id));
                deviceNode.AppendChild(CreateXmlElement(xmlDoc, "manufacturer", flashDeviceInfo.manufacturer));
                deviceNode.AppendChild(CreateXmlElement(xmlDoc, "model", flashDeviceInfo.model));
                deviceNode.AppendChild(CreateXmlElement(xmlDoc, "product_board", flashDeviceInfo.product_board));
                deviceNode.AppendChild(CreateXmlElement(xmlDoc, "product_device", flashDeviceInfo.product_device));
                deviceNode.AppendChild(CreateXmlElement(xmlDoc, "product_name", flashDeviceInfo.product_name));
                deviceNode.AppendChild(CreateXmlElement(xmlDoc, "serial_number", flashDeviceInfo.serial_number));
                deviceNode.AppendChild(CreateXmlElement(xmlDoc, "version", flashDeviceInfo.version));
                // Local time to the minute, in year-month-day hours:minutes form.
                deviceNode.AppendChild(CreateXmlElement(xmlDoc, "flashRootDateTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm")));
                // displayName and alias both take deviceInfo.ProductName rather than any native
                // field.
                deviceNode.AppendChild(CreateXmlElement(xmlDoc, "displayName", deviceInfo.ProductName));
                deviceNode.AppendChild(CreateXmlElement(xmlDoc, "alias", deviceInfo.ProductName));

                string flashFolder = Path.Combine(BaseConfig.MyAppDataPath, "FlashRootPackage");
                if (!Directory.Exists(flashFolder))
                {
                    Directory.CreateDirectory(flashFolder);
                }

                string filePath = Path.Combine(flashFolder, "AndroidDeviceInfo.xml");
                // Overwrites any earlier file, so only the most recently saved device is kept.
                xmlDoc.Save(filePath);
            }
            catch (Exception ex)
            {
                // File and XML errors are traced and swallowed; the caller cannot tell whether the
                // save succeeded.
                Trace.WriteLine("SaveResueDocument Error: " + ex.Message);
            }
        }

        private static XmlElement CreateXmlElement(XmlDocument xmlDoc, string name, string value)
        {
            XmlElement xmlElement = xmlDoc.CreateElement(name);
            xmlElement.InnerText = value;
            return xmlElement;
        }


        /// <summary>
        /// True when the saved file exists; its contents are not read or checked.
        /// </summary>
        public static bool BrushDeviceExists()
        {
            string flashFolder = Path.Combine(BaseConfig.MyAppDataPath, "FlashRootPackage");
            string filePath = Path.Combine(flashFolder, "AndroidDeviceInfo.xml");
            return File.Exists(filePath);
        }
    }
}
