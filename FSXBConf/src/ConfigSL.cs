/*
 * Saves a list of device settings to an XML file and reads one device's settings back. SaveAs
 * writes a config root with one device element per struct. Each device holds bd, mm and rt bytes
 * and a routing_table of row elements carrying ni, c1, c2 and c3. Load walks the same elements in
 * document order and fills a single struct. Both methods write numbers as hex text, so element
 * names, attribute names and the hex format must match on both sides.
 */
using System.Xml;
using System.Text;
using System.Globalization;
using System.Windows.Forms;

namespace FSXBConf
{
    class ConfigSL
    {
        /// <summary>
        /// Reads back one device's settings. Every device element in the file writes into the same
        /// struct, from its first row on, so later devices overwrite earlier ones.
        /// </summary>
        public static DeviceConfigStruct Load(string path)
        {
            XmlTextReader xmlReader = null;
            // The table has room for 32 rows, so a device with more than 32 row elements overflows
            // it and loading stops there.
            DeviceConfigStruct devConfig=new DeviceConfigStruct(32);
            // Index of the current routing row; it starts at -1 so the first row element moves it
            // to 0, and the c1, c2 and c3 values that follow land in that row.
            int row = -1;

            try
            {
                xmlReader = new XmlTextReader(path);
                // With no resolver set, the reader does not fetch external entities or DTDs
                // referenced by the file.
                xmlReader.XmlResolver = null;

                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        switch (xmlReader.Name)
                        {
                            case "device":
                                // The attribute name is spelled exactly as SaveAs writes it;
                                // changing only one side leaves description null after loading.
                                devConfig.description = xmlReader.GetAttribute("desctiption");
                                // Each device starts its rows again at index 0.
                                row = -1;
                                break;
                            case "bd":
                                // Text is parsed as hex with no prefix, so "1A" gives 26; text
                                // that is not hex throws and ends loading.
                                devConfig.bd = byte.Parse(xmlReader.ReadString(), NumberStyles.HexNumber);
                                break;
                            case "mm":
                                devConfig.mm = byte.Parse(xmlReader.ReadString(), NumberStyles.HexNumber);
                                break;
                            case "rt":
                                devConfig.rt = byte.Parse(xmlReader.ReadString(), NumberStyles.HexNumber);
                                break;
                            case "row":
                                row++;
                                devConfig.routingTable[row].ni = xmlReader.GetAttribute("ni");
                                break;
                            case "c1":
                                // A c1, c2 or c3 element that comes before any row element indexes
                                // row -1, which throws and ends loading.
                                devConfig.routingTable[row].c1 = ulong.Parse(xmlReader.ReadString(), NumberStyles.HexNumber);
                                break;
                            case "c2":
                                devConfig.routingTable[row].c2 = byte.Parse(xmlReader.ReadString(), NumberStyles.HexNumber);
                                break;
                            case "c3":
                                devConfig.routingTable[row].c3 = byte.Parse(xmlReader.ReadString(), NumberStyles.HexNumber);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch { }
            finally
            {
                // Runs on both the normal and the failing path; the reader is null only if its
                // constructor threw.
                if (xmlReader != null) xmlReader.Close();
            }
            return devConfig;
        }



        public static void SaveAs(string path, DeviceConfigStruct[] dcStructs)
        {
            using (XmlTextWriter xmlWriter = new XmlTextWriter(path, Encoding.UTF8))
            {
                xmlWriter.WriteStartDocument();
                xmlWriter.WriteWhitespace("\r\n");
                xmlWriter.WriteStartElement("config");

                foreach (DeviceConfigStruct devConfig in dcStructs)
                {
                    // These whitespace calls only indent the output, one space per nesting level
                    // after each line break.
                    xmlWriter.WriteWhitespace("\r\n ");
                    xmlWriter.WriteStartElement("device");
                    xmlWriter.WriteAttributeString("desctiption", devConfig.description);
                    xmlWriter.WriteWhitespace("\r\n  ");
                    xmlWriter.WriteElementString("bd", devConfig.bd.ToString("X2"));
                    xmlWriter.WriteElementString("mm", devConfig.mm.ToString("X2"));
                    xmlWriter.WriteElementString("rt", devConfig.rt.ToString("X2"));
                    xmlWriter.WriteStartElement("routing_table");
                    xmlWriter.WriteWhitespace("\r\n   ");
                    int i;
                    // Every entry of the routing table is written, used or not, so the file holds
                    // as many rows as the table has entries.
                    for (i = 0; i < devConfig.routingTable.Length; i++)
                    {
                        xmlWriter.WriteStartElement("row");
                        xmlWriter.WriteAttributeString("ni", devConfig.routingTable[i].ni);
                        xmlWriter.WriteWhitespace("\r\n    ");
                        // X16 pads c1 to 16 hex digits, so 255 becomes "00000000000000FF"; X2 pads
                        // the byte fields to two digits.
                        xmlWriter.WriteElementString("c1", devConfig.routingTable[i].c1.ToString("X16"));
                        xmlWriter.WriteElementString("c2", devConfig.routingTable[i].c2.ToString("X2"));
                        xmlWriter.WriteElementString("c3", devConfig.routingTable[i].c3.ToString("X2"));
                        xmlWriter.WriteWhitespace("\r\n   ");
                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteWhitespace("\r\n  ");
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteWhitespace("\r\n ");
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteWhitespace("\r\n");
                }
                // Closes config, the only element still open after the device loop.
                xmlWriter.WriteEndElement(); 
                xmlWriter.WriteEndDocument();
                xmlWriter.Flush();
                xmlWriter.Close();
            } 
        }
    }
}
