/*
 * Stores an array of NetworkRestore entries in NetworkRestore.xml in the current working directory
 * and reads it back. WriteNetRes replaces the file with a NetworkRestoreCollection root holding
 * one NetworkRestore element per entry: the label goes in name, and the four set fields go in OP,
 * OI, CH and ZS as bare uppercase hex. ReadNetRes parses those same attributes as hex, so a format
 * change in one method must be mirrored in the other.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Net.Sockets;
using System.Xml;
using System.Globalization;
using System.Windows.Forms;
using CRC64;
using PCConnection;
using System.Runtime.CompilerServices;

namespace AdjustorRZ
{
    class NetResLoader
    {
        /// <summary>
        /// Returns entries in document order. Any exception ends the read silently and returns the
        /// entries gathered so far; causes include a missing file, a missing attribute, or text
        /// that is not hex or is too large for its field. A missing file therefore gives an empty
        /// array.
        /// </summary>
        public static NetworkRestore[] ReadNetRes()
        {
            List<NetworkRestore> nrs = new List<NetworkRestore>();
            XmlTextReader reader = null;
            try
            {
                // Load the source file into the XmlTextReader.
                reader = new XmlTextReader(".\\NetworkRestore.xml");
                // Stops the reader from resolving external resources, such as a DTD the file
                // refers to.
                reader.XmlResolver = null;
                // Parse the file. Read each node of the xml document.
                while (reader.Read())
                {
                    // if the current node is a NetworkRestore element, read its attributes.
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        NetworkRestore nr = new NetworkRestore();
                        // An element with this name is taken at any depth; the root element's name
                        // is not checked.
                        if (reader.Name == "NetworkRestore")
                        {
                            nr.label = reader.GetAttribute("name");
                            // AllowHexSpecifier takes bare hex digits with no 0x prefix, which is
                            // what WriteNetRes writes; for example "1A" parses as 26.
                            nr.set.OP = UInt64.Parse(reader.GetAttribute("OP"), NumberStyles.AllowHexSpecifier);
                            nr.set.OI = UInt16.Parse(reader.GetAttribute("OI"), NumberStyles.AllowHexSpecifier);
                            nr.set.CH = Byte.Parse(reader.GetAttribute("CH"), NumberStyles.AllowHexSpecifier);
                            nr.set.ZS = Byte.Parse(reader.GetAttribute("ZS"), NumberStyles.AllowHexSpecifier);
                            nrs.Add(nr);
                        }
                    }

                }
            }
            catch(Exception)
            {
            }
            finally
            {
                if(reader != null)
                    reader.Close();
            }
            return nrs.ToArray();
        }

        public static void WriteNetRes(NetworkRestore[] networkRestores)
        {
            // assume networkRestores already populated
            using (XmlTextWriter writer = new XmlTextWriter(@".\NetworkRestore.xml", System.Text.Encoding.UTF8))
            {
                writer.WriteStartDocument();
                writer.WriteWhitespace("\r\n");
                writer.WriteStartElement("NetworkRestoreCollection");
                // With the writer's default formatting, the entries follow one another on this
                // single indented line.
                writer.WriteWhitespace("\r\n  ");
                foreach (NetworkRestore networkRestore in networkRestores)
                {
                    writer.WriteStartElement("NetworkRestore");
                    writer.WriteAttributeString("name", networkRestore.label);
                    // Format "X" gives uppercase hex with no prefix or padding, so 26 is written
                    // as "1A".
                    writer.WriteAttributeString("OP", networkRestore.set.OP.ToString("X"));
                    writer.WriteAttributeString("OI", networkRestore.set.OI.ToString("X"));
                    writer.WriteAttributeString("CH", networkRestore.set.CH.ToString("X"));
                    writer.WriteAttributeString("ZS", networkRestore.set.ZS.ToString("X"));
                    writer.WriteEndElement();
                }
                writer.WriteWhitespace("\r\n");
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }
        }
    }
}
