/*
 * Merges configuration shipped in package folders into the machine-wide local copies kept under
 * the common application data folder. Main lists every subdirectory of the merger folder and, for
 * each one, merges the device info XML, then the products XML, then the language text files, and
 * then copies the skin images. Each XML merge reads the package file and the local file into
 * lists, updates matching local entries in place, appends new ones, drops duplicates, and writes a
 * temporary file. File.Replace then swaps that temporary file over the local file and the backup
 * it leaves is deleted. Most failures are caught, and the local file is left as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Security;
using System.IO;

namespace GalnoTra
{
    /// <summary>
    /// Its only state is the five local paths set in the constructor, so each Do method depends
    /// only on those paths and on the package directory it is given.
    /// </summary>
    class GalnoTra
    {
        #region << constants >>

        /// <summary>
        /// This name is used both inside a package directory and in the local device folder. The
        /// tmp and bak names below are only used around the File.Replace call.
        /// </summary>
        public const string DEVICEINFOPACKAGE_FILE = "DeviceInfo.xml";
        /// <summary>
        /// xmlDevInfoSerialization always writes to this name, overwriting any copy left from an
        /// earlier run, before it is swapped over the local file.
        /// </summary>
        public const string DEVICEINFOTMP_FILE = "DeviceInfo(tmp).xml";
        /// <summary>
        /// This backup is passed to File.Replace and deleted straight after a successful replace,
        /// so it does not persist.
        /// </summary>
        public const string DEVICEINFOBAK_FILE = "DeviceInfo.xml.bak";

        /// <summary>
        /// In a package this file sits under a UIXml subfolder, while locally it sits directly in
        /// PRODUCT_PATH.
        /// </summary>
        public const string PRODUCTSPACKAGE_FILE = "Products.xml";
        /// <summary>
        /// The temporary file is built line by line from the local Products.xml by
        /// xmlProdDataSerialization.
        /// </summary>
        public const string PRODUCTTMP_FILE = "Products(tmp).xml";
        public const string PRODUCTBAK_FILE = "Products.xml.bak";

        /// <summary>
        /// These subfolder names are looked for inside each package directory. They have no
        /// trailing separator, so callers add one.
        /// </summary>
        public const string LANG_PACKAGE_PATH = "lang";
        public const string SKINS_PACKAGE_PATH = "skins";
        #endregion

        #region << constant variables >>
        /// <summary>
        /// This is the element that marks one product button block. It is matched as an element
        /// name by the XML reader and as a plain substring by the line copier in
        /// xmlProdDataSerialization.
        /// </summary>
        public const string PRODBTNDATA = "PRODUCTBTNDATA";
        public const string NAME = "name=";
        public const string CAP = "caption=";
        public const string NAVI = "navigate=";
        public const string IACT_O = "inactive_opacity=";
        public const string TAB = "    ";
        /// <summary>
        /// This element name is matched as a switch case when reading a product button's nested sub
        /// products.
        /// </summary>
        public const string SUBPRODUCT = "SUBPRODUCT";
        public const string SBMN = "SBMN>";
        public const string SBMO = "SBMO>";
        public const string SBMD = "SBMD>";
        public const string SBMDS = "SBMDS>";
        public const string SBMM = "SBMM>";
        public const string SPNGN = "SPNGN>";
        #endregion

        #region << member variables >>
        /// <summary>
        /// These are local target folders. The first three end with a backslash and are joined
        /// directly to bare file names. The lang and skins paths do not, which is why copySkinFiles
        /// keeps the leading separator of each relative file name.
        /// </summary>
        public string MERGER_PATH;
        public string DEVICEINFO_PATH;
        public string PRODUCT_PATH;
        public string LANG_LOCAL_PATH;
        public string SKINS_LOCAL_PATH;
        #endregion

        #region << constructor >>

        public GalnoTra()
        {
            // CommonApplicationData is shared by all users of the machine, so every account reads
            // and writes the same merged files.
            String pSpecialCommonPath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            // Each subdirectory of this folder is treated as one package by Main.
            MERGER_PATH = pSpecialCommonPath + "\\Ixtelin\\Synapse\\Devices\\Merger\\";
            DEVICEINFO_PATH = pSpecialCommonPath + "\\Ixtelin\\Synapse\\Devices\\";
            // The local Products.xml and its tmp and bak siblings live in this folder.
            PRODUCT_PATH = pSpecialCommonPath + "\\Ixtelin\\Synapse\\Devices\\UIXML\\";
            LANG_LOCAL_PATH = pSpecialCommonPath + "\\Ixtelin\\Synapse\\Devices\\lang";
            SKINS_LOCAL_PATH = pSpecialCommonPath + "\\Ixtelin\\Synapse\\Devices\\skins";

        }
        #endregion

        #region << static function is > IsWinXP, IsWinVistaOrHigher >>
        /// <summary>
        /// Both checks return false on any platform other than Win32NT, so outside NT they are not
        /// opposites of each other.
        /// </summary>
        private static bool IsWinXP()
        {
            // Windows versions below major 6 count as XP here, and everything from 6 up counts as
            // Vista or higher.
            OperatingSystem os = Environment.OSVersion;
            return (os.Platform == PlatformID.Win32NT) && (os.Version.Major < 6);
        }

        private static bool IsWinVistaOrHigher()
        {
            OperatingSystem os = Environment.OSVersion;
            return (os.Platform == PlatformID.Win32NT) && !(os.Version.Major < 6);
        }
        #endregion

        #region  << DeviceInfoXml Deserialization Serialization functor is > xmlDevInfoDeserialization, xmlDevInfoSerialization >>
        /// <summary>
        /// upon reading the DeviceInfo.xml residing at a specific config location, 
        /// the deserialization of the data is sent in a list container to the caller 
        /// where it checks for data that is already existing or lacking which in return
        /// will be serialized with the new data.
        /// </summary>
        /// <param name="pReader"> DeviceInfo.xml reader.</param>
        /// <param name="pList"> list container list<Device> pList.</param>
        /// <returns>True</returns>
        public bool xmlDevInfoDeserialization(XmlReader pReader, out List<DeviceInfo> pList)
        {
            // The list is created before the try, so the caller always gets a list back, even when
            // reading stops with an exception.
            pList = new List<DeviceInfo>();
            // pPNode holds the name of the simple element being read. pCNode holds the name of the
            // current child element inside an Edition, SKU or manifest.
            String pPNode = "", pCNode = "";
            try
            {
                // Each PluginDevice element becomes one DeviceInfo. The reader is stepped through
                // a fixed expected layout, and the paired Read calls pass over an end tag and the
                // whitespace node after it. An indented file, such as the one
                // xmlDevInfoSerialization writes, has exactly that layout; a file laid out
                // differently would leave the reader on other nodes.
                while (pReader.Read())
                {
                    if (pReader.NodeType == XmlNodeType.Element)
                    {
                        if (pReader.Name == "PluginDevice")
                        {
                            // This moves off the PluginDevice start tag onto the whitespace before
                            // its first child.
                            pReader.Read();
                            DeviceInfo pDeviceInfo = new DeviceInfo();
                            // The loop ends when the reader stops on an end element that is not
                            // handled inside a branch. Each pass reads first and breaks as soon as
                            // that read lands on </PluginDevice>.
                            while (pReader.NodeType != XmlNodeType.EndElement)
                            {
                                pReader.Read();
                                if (pReader.NodeType == XmlNodeType.EndElement)
                                {
                                    if (pReader.Name == "PluginDevice")
                                        break;
                                }
                                // These are single-text elements. The name is remembered and the
                                // reader advances until its end tag, storing the text node through
                                // the matching setter. The Read after the loop then steps past the
                                // end tag into the following whitespace.
                                if ((pReader.Name == "Name" || pReader.Name == "PID"
                                    || pReader.Name == "HomeDirectory" || pReader.Name == "AutomaticInstall"))
                                {
                                    pPNode = pReader.Name;
                                    while (pReader.NodeType != XmlNodeType.EndElement)
                                    {
                                        pReader.Read();
                                        if (pReader.NodeType == XmlNodeType.Text)
                                        {
                                            if (pPNode == "Name")
                                                pDeviceInfo.setName(pReader.Value);
                                            else if (pPNode == "PID")
                                                pDeviceInfo.setPid(pReader.Value);
                                            else if (pPNode == "HomeDirectory")
                                                pDeviceInfo.setHomeDir(pReader.Value);
                                            else if (pPNode == "AutomaticInstall")
                                                pDeviceInfo.setAutoInstall(pReader.Value);

                                            // After the text node this lands on the element's end
                                            // tag, which ends the loop.
                                            pReader.Read(); // end tag </Name>,</PID>
                                        }
                                    }// end tag </Name>,</PID>
                                    pReader.Read();
                                }
                                else if (pReader.Name == "OverrideDeviceList" || pReader.Name == "Editions"
                                     || pReader.Name == "ExternalManifests")
                                {
                                    pReader.Read();
                                }
                                else if (pReader.Name == "Edition")
                                {
                                    Editions pEditions;
                                    pReader.Read();
                                    // The reader now stands on the first child of the Edition,
                                    // normally <Id>.
                                    pReader.Read(); // <Edition..>
                                    while (pReader.NodeType != XmlNodeType.EndElement)
                                    {
                                        // From the second Edition on, the reader arrives on the
                                        // Edition start tag itself, so two reads move it to that
                                        // Edition's first child.
                                        if (pReader.Name == "Edition")
                                        {
                                            pReader.Read();
                                            pReader.Read();
                                        }

                                        // A new Editions value is built for every Edition. A child
                                        // that is missing leaves its field null.
                                        pEditions = new Editions();
                                        pCNode = "";
                                        while (pReader.NodeType != XmlNodeType.EndElement)
                                        {
                                            pCNode = pReader.Name;
                                            pReader.Read();
                                            if (pReader.NodeType == XmlNodeType.Text)
                                            {
                                                if (pCNode == "Id")
                                                    pEditions.pEditionId = pReader.Value;
                                                else if (pCNode == "MenuName")
                                                    pEditions.pMenuName = pReader.Value;

                                                // These three reads step over the text's end tag and
                                                // the whitespace after it, onto the next child or
                                                // the </Edition> end tag.
                                                pReader.Read();
                                                pReader.Read();
                                                pReader.Read();
                                            }
                                        }// <Id>, <MenuName>
                                        pDeviceInfo.setEditions(pEditions);
                                        // The two reads leave the reader on either the next
                                        // <Edition> or </Editions>, which ends this loop.
                                        pReader.Read(); // end element
                                        pReader.Read(); // <Edition..> || </Editions>
                                    }
                                    // This steps past </Editions> into whitespace, so the outer
                                    // loop's next Read reaches the next section of the device.
                                    pReader.Read(); // past </Editions>
                                }
                                else if (pReader.Name == "SKUs")
                                {
                                    SKUs pSKUs;

                                    pReader.Read();
                                    pReader.Read(); // <SKU..>
                                    while (pReader.NodeType != XmlNodeType.EndElement)
                                    {
                                        if (pReader.Name == "SKU")
                                        {
                                            pReader.Read();
                                            pReader.Read();
                                        }

                                        pSKUs = new SKUs();
                                        pCNode = "";
                                        while (pReader.NodeType != XmlNodeType.EndElement)
                                        {
                                            pCNode = pReader.Name;
                                            pReader.Read();
                                            if (pReader.NodeType == XmlNodeType.Text)
                                            {
                                                if (pCNode == "Id")
                                                    pSKUs.pSKUId = pReader.Value;
                                                else if (pCNode == "MenuName")
                                                    pSKUs.pMenuName = pReader.Value;

                                                pReader.Read();
                                                pReader.Read();
                                                pReader.Read();
                                            }
                                        }// <Id>, <MenuName>

                                        // Each SKU is stored as soon as its end tag is reached.
                                        pDeviceInfo.setSKUs(pSKUs);
                                        pReader.Read(); // end element
                                        pReader.Read(); // <SKU..> || </SKUs>
                                    }
                                    pReader.Read(); // past </SKUs>
                                }
                                else if (pReader.Name == "ExternalManifest")
                                {
                                    pReader.Read();
                                    pReader.Read(); // <ExternalManifest>
                                    ExternalManifest pExtManifest;
                                    pCNode = "";
                                    pExtManifest = new ExternalManifest();
                                    // A manifest with no LocalFile still gets an empty file list.
                                    pExtManifest.m_pFileNames = new List<String>();
                                    if (pReader.Name == "ManifestName")
                                    {
                                        pCNode = pReader.Name;
                                        pReader.Read();
                                        if (pReader.NodeType == XmlNodeType.Text)
                                        {
                                            if (pCNode == "ManifestName")
                                                pExtManifest.m_pManifestName = pReader.Value;
                                        }
                                        // These reads pass over </ManifestName> and whitespace and
                                        // land on <LocalFiles>.
                                        pReader.Read();
                                        pReader.Read();
                                        pReader.Read(); //<LocalFiles>
                                    }
                                    if (pReader.Name == "LocalFiles")
                                    {
                                        pReader.Read();
                                        pReader.Read(); // <LocalFile..>

                                        // Every LocalFile adds its Filename text to the manifest's
                                        // list through setFileNames, so a manifest with three
                                        // LocalFile entries ends up with three names.
                                        while (pReader.NodeType != XmlNodeType.EndElement)
                                        {
                                            if (pReader.Name == "LocalFile")
                                            {
                                                pReader.Read();
                                                pReader.Read(); // <Filename>..</Filename>
                                                while (pReader.NodeType != XmlNodeType.EndElement)
                                                {
                                                    pCNode = pReader.Name;
                                                    pReader.Read();
                                                    if (pReader.NodeType == XmlNodeType.Text)
                                                    {
                                                        if (pCNode == "Filename")
                                                            pExtManifest.setFileNames(pReader.Value);
                                                        // This lands on </LocalFile>, which ends the inner
                                                        // loop for this file.
                                                        pReader.Read();
                                                        pReader.Read(); // </Filename
                                                        pReader.Read(); // </Local File
                                                    }
                                                }// </Filename>, </LocalFile>

                                                pReader.Read(); // </LocalFile>
                                                // The reader now stands on the next <LocalFile>, or
                                                // on </LocalFiles>, which ends the loop.
                                                pReader.Read(); // <LocalFile> or </LocalFiles>
                                            }
                                        }// <LocalFile>, </LocalFiles>

                                        pDeviceInfo.setExternalManifest(pExtManifest);

                                        // An empty <LocalFiles /> has no end tag, so the reader
                                        // already stands on </ExternalManifest>.
                                        if (pReader.Name == "LocalFiles")
                                        {
                                            pReader.Read();
                                            pReader.Read();
                                        }
                                        // This moves past </ExternalManifest>. A following
                                        // manifest is then reached by the outer loop, and
                                        // </ExternalManifests> goes through the wrapper branch.
                                        pReader.Read();

                                    }// </LocalFiles>,  // </ExternalManifest>
                                }
                                else
                                {
                                    // Any other element, such as VID or IsVirtualDevice, is
                                    // skipped with three reads that cover its text, its end tag
                                    // and the whitespace after it. Its value is not kept, and
                                    // xmlDevInfoSerialization writes fixed values for those
                                    // elements again.
                                    pReader.Read();
                                    pReader.Read();
                                    pReader.Read(); // EndElement
                                }
                            }// </ExternalManifest> || EndElement(PluginDevice) 
                            // The device is added only after the loop has reached its
                            // </PluginDevice>.
                            pList.Add(pDeviceInfo);

                        }// PluginDevice
                    } // NodeType == Element
                }// while (pReader.Read()) loop
            }
            catch (Exception)
            {
                // On any exception the caller gets false, and both Do methods then stop without
                // writing anything.
                return false;
            }
            return true;
        }

        /// <summary>
        /// upon reading the DeviceInfo data that already exists with the new data to be added that was yet
        /// serialized to a temporary file called "DeviceInfo(tmp).xml" that resides in the config folder location
        /// the function will rename the "DeviceInfo(tmp).xml > DeviceInfo.xml - which contains the merged data.
        /// </summary>
        /// <param name="pList">list container containing the data to be serialized to file "DeviceInfo(tmp).xml"</param>
        public bool xmlDevInfoSerialization(List<DeviceInfo> pList)
        {
            // PluginInfo Document
            #region << write data to DeviceInfo(tmp).xml file >>

            XmlWriterSettings pXmlWriterSettings = new XmlWriterSettings();
            // Indentation is required here because xmlDevInfoDeserialization counts on the
            // whitespace nodes between tags when this file is read back on a later run.
            pXmlWriterSettings.Indent = true;
            // The temporary file sits in DEVICEINFO_PATH, the same folder as the local file, which
            // File.Replace later swaps it over.
            XmlWriter pXmlWriter = XmlWriter.Create(DEVICEINFO_PATH + DEVICEINFOTMP_FILE, pXmlWriterSettings);
            if (pXmlWriter == null)
            {
                pXmlWriter.Flush();
                pXmlWriter.Close();
                return false;
            }

            // The root element and its header elements are written as constants on every run.
            // Values from the package or the local file are not carried over for them.
            pXmlWriter.WriteStartDocument();
            pXmlWriter.WriteStartElement("PluginInfo");
            pXmlWriter.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
            pXmlWriter.WriteAttributeString("xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema");

            pXmlWriter.WriteElementString("AssemblyName", "IxtelinConfigNative.dll");
            pXmlWriter.WriteElementString("ConfiguratorName", "Ixtelin");
            pXmlWriter.WriteElementString("CultureName", "en-US");
            pXmlWriter.WriteElementString("Description", "Ixtelin Configurator");
            pXmlWriter.WriteElementString("LatestVersion", "2.0.0.0");

            // Devices are written in list order. Because the merge appends new devices, existing
            // local devices keep their place and package additions come after them.
            pXmlWriter.WriteStartElement("PluginDevices");
            foreach (DeviceInfo pDevInfo in pList)
            {
                pXmlWriter.WriteStartElement("PluginDevice");
                pXmlWriter.WriteElementString("Name", pDevInfo.m_pName);
                pXmlWriter.WriteElementString("PID", pDevInfo.m_pPid);
                // VID and IsVirtualDevice are not stored in DeviceInfo, so the same fixed values
                // are written for every device.
                pXmlWriter.WriteElementString("VID", "5426");
                pXmlWriter.WriteElementString("HomeDirectory", pDevInfo.m_pHomeDir);
                pXmlWriter.WriteElementString("IsVirtualDevice", "false");

                // An empty OverrideDeviceList element is always written. The reader passes it
                // through its wrapper branch.
                pXmlWriter.WriteStartElement("OverrideDeviceList");
                pXmlWriter.WriteEndElement(); // end OverrideDeviceList
                // The Editions wrapper, like the SKUs wrapper below, is only written when there is
                // at least one entry.
                if (pDevInfo.m_pEditions.Count > 0)
                {
                    pXmlWriter.WriteStartElement("Editions");
                    foreach (Editions pEdition in pDevInfo.m_pEditions)
                    {
                        pXmlWriter.WriteStartElement("Edition");
                        pXmlWriter.WriteElementString("Id", pEdition.pEditionId);
                        pXmlWriter.WriteElementString("MenuName", pEdition.pMenuName);
                        pXmlWriter.WriteEndElement();
                    }
                    pXmlWriter.WriteEndElement();
                }
                if (pDevInfo.m_pSKUs.Count > 0)
                {
                    pXmlWriter.WriteStartElement("SKUs");
                    foreach (SKUs pSKUs in pDevInfo.m_pSKUs)
                    {
                        pXmlWriter.WriteStartElement("SKU");
                        pXmlWriter.WriteElementString("Id", pSKUs.pSKUId);
                        pXmlWriter.WriteElementString("MenuName", pSKUs.pMenuName);
                        pXmlWriter.WriteEndElement();
                    }
                    pXmlWriter.WriteEndElement();
                }

                // AutomaticInstall is left out when it holds an empty string.
                if (pDevInfo.m_pIsAutoInstall != "")
                    pXmlWriter.WriteElementString("AutomaticInstall", pDevInfo.m_pIsAutoInstall);

                if (pDevInfo.m_pExtManifest.Count > 0)
                {
                    pXmlWriter.WriteStartElement("ExternalManifests");
                    foreach (ExternalManifest pExtManifest in pDevInfo.m_pExtManifest)
                    {
                        pXmlWriter.WriteStartElement("ExternalManifest");
                        pXmlWriter.WriteElementString("ManifestName", pExtManifest.m_pManifestName);
                        // LocalFiles is written even when a manifest has no file names, which
                        // gives an empty <LocalFiles /> element. The reader handles that case with
                        // its special check.
                        pXmlWriter.WriteStartElement("LocalFiles");
                        foreach (String pfileName in pExtManifest.m_pFileNames)
                        {
                            pXmlWriter.WriteStartElement("LocalFile");
                            pXmlWriter.WriteElementString("Filename", pfileName);
                            pXmlWriter.WriteEndElement();// LocalFile
                        }
                        pXmlWriter.WriteEndElement(); // LocalFiles
                        pXmlWriter.WriteEndElement(); // ExternalManifest
                    }
                    pXmlWriter.WriteEndElement();
                }

                pXmlWriter.WriteEndElement(); // EndPluginDevice
            }
            pXmlWriter.WriteEndElement();
            pXmlWriter.WriteEndDocument();
            // The writer is flushed and closed before returning, so the temporary file is complete
            // and unlocked when File.Replace moves it.
            pXmlWriter.Flush();
            pXmlWriter.Close();
            #endregion
            return true;
        }

        /// <summary>
        /// xmlDataValidate compares every element in the list containers p1_list, p2_list
        /// to look for duplicates in the merged write data for the files DeviceInfo.xml, Products.xml.
        /// </summary>
        /// <typeparam name="T"> xmlDataValidate<DeviceInfo> for device info list data</typeparam>
        ///                      xmlDataValidate<ProductData> for product xml data </typeparam>
        /// <param name="pList"> pList is a container of container for both typing.</param>
        /// <param name="pValList"> The list to be validated.</param>
        /// <returns></returns>
        public int xmlDataValidate<T>(List<T> pList, ref List<T> pValList)
        {
            // For each item in pList, the loop scans pValList, and the first equal entry marks the
            // item as found. Every later entry equal to the item is collected as a duplicate.
            // Example: if pValList holds X, Y and X2, and X2 equals X, then X2 is collected and
            // one matching entry is removed, so X appears once.
            List<T> pInvalidList = new List<T>();
            bool pIsFound = false;
            foreach (T pObj in pList)
            {
                pIsFound = false;
                foreach (T pObjVal in pValList)
                {
                    // Equality is decided by the element type's Equals. Entries in pValList that
                    // match nothing in pList are never checked.
                    if (pObj.Equals(pObjVal) && pIsFound != false)
                    {
                        pInvalidList.Add(pObjVal);
                    }
                    else if (pObj.Equals(pObjVal) && !pIsFound)
                    {
                        pIsFound = true;
                    }
                }
            }
            // Removal happens after both loops because changing pValList while it is being
            // enumerated would throw. List.Remove also matches by Equals and deletes one entry per
            // collected duplicate.
            if (pInvalidList.Count > 0)
            {
                foreach (T pObj in pInvalidList)
                {
                    pValList.Remove(pObj);
                }
            }
            // The result is always 0, and both callers ignore it.
            return 0;
        }

        /// <summary>
        /// DoFormatDevInfoXML is the controller option for the writing the data of DeviceInfo.xml.
        /// in the parameter pProduct there a list container for the deserialized flat data called pNewDevList, 
        /// another to hold the last snapshot of the xml data called pOldDevList.
        /// </summary>
        /// <param name="pProduct"> Takes the full path with product, and the file (FullPath\DeviceInfo.xml).</param>
        public void DoFormatDevInfoXML(string pProduct)
        {
            // list contains new devices added to the Merger/{product} directory with specified
            // filename in DEVICEINFOPACKAGE_FILE
            List<DeviceInfo> pNewDevList = null;
            // list contains old devices with the filename in Directory "src/DeviceInfo.xml"
            List<DeviceInfo> pOldDevList = null;
            bool pResRead;
            // The package file sits directly in the package directory, unlike Products.xml, which
            // sits under UIXml.
            String pPackageDevXML = pProduct + "\\" + DEVICEINFOPACKAGE_FILE;
            // just in case
            if (File.Exists(pPackageDevXML) == false)
            {
                return;
            }
            // Each reader is closed before the next step, so the local file is not held open when
            // File.Replace swaps it.
            XmlReader pDevReader = XmlReader.Create(pPackageDevXML);
            pResRead = xmlDevInfoDeserialization(pDevReader, out pNewDevList);
            pDevReader.Close();
            if (false == pResRead)
            {
                return;
            }
            // if found replace or rename to DeviceInfo(tmp).xml later write/merge to DeviceInfo(tmp).xml
            // or else ignore.
            if (File.Exists(DEVICEINFO_PATH + DEVICEINFOPACKAGE_FILE))
            {
                pDevReader = XmlReader.Create(DEVICEINFO_PATH + DEVICEINFOPACKAGE_FILE);
                pResRead = xmlDevInfoDeserialization(pDevReader, out pOldDevList);
                pDevReader.Close();
                if (false == pResRead)
                {
                    return;
                }
            }
            bool pResMerge = false;
            if (pOldDevList != null) // same as testing if the file DeviceInfo.xml exists or not
            {
                // The merge returns false without changes when either list is empty. The local
                // list is still validated and written out in that case.
                xmlDeviceInfoDataMerge(pNewDevList, ref pOldDevList);
                xmlDataValidate<DeviceInfo>(pNewDevList, ref pOldDevList);
                // Writing succeeds only when the temporary file is complete. A false result skips
                // the replace below.
                pResMerge = xmlDevInfoSerialization(pOldDevList);
            }
            // write file DeviceInfo.xml.
            if (pResMerge)
            {
                try
                {
                    // File.Replace moves the temporary file over DeviceInfo.xml and keeps the
                    // previous content as the bak file, which is then removed. The destination
                    // must exist, and it does here because it was just read.
                    File.Replace(DEVICEINFO_PATH + DEVICEINFOTMP_FILE, DEVICEINFO_PATH + DEVICEINFOPACKAGE_FILE, DEVICEINFO_PATH + DEVICEINFOBAK_FILE, false);
                    File.Delete(DEVICEINFO_PATH + DEVICEINFOBAK_FILE);
                }
                catch (Exception)
                {
                    // If the replace fails the temporary file is deleted and the local
                    // DeviceInfo.xml is left as it was.
                    File.Delete(DEVICEINFO_PATH + DEVICEINFOTMP_FILE);
                }
            }
        }
        #endregion

        #region << ProductXML Serialization Deserialization functor is > xmlProdDataDeserialization, xmlProdDataSerialization  >>

        /// <summary>
        /// upon the configurator page launch, settings->Data for copying the graphic data, format(png/bitmap), frames is deserialized and
        /// also merging the  ProductData information for existing and the new addition for serialization.
        /// </summary>
        /// <param name="pReader">XmlReader of Ixtelin UIXML/Products.xml</param>
        /// <param name="pList">List container of all product data information with respect to buttons</param>
        /// <returns>True</returns>
        public bool xmlProdDataDeserialization(XmlReader pReader, out List<ProductData> pList)
        {
            // The list is created before the try, so the caller always receives a list, even after
            // a failure.
            pList = new List<ProductData>();
            try
            {
                while (pReader.Read())
                {
                    // Only PRODUCTBTNDATA start elements begin a button. Everything else at the
                    // top level is skipped.
                    if (pReader.NodeType == XmlNodeType.Element
                        && pReader.Name == PRODBTNDATA)
                    {// PRODUCTBTNDATA
                        // GetAttribute returns null for any attribute the element lacks, and that
                        // null is passed on to ProductData as it is.
                        String pName = pReader.GetAttribute("name");
                        String pCaption = pReader.GetAttribute("caption");
                        String pNavi = pReader.GetAttribute("navigate");
                        String pInactiveOpacity = pReader.GetAttribute("inactive_opacity");
                        BitmapState pSBM;
                        PNGState pSPNGN;
                        pSPNGN = new PNGState();
                        pSBM = new BitmapState();
                        List<SubProduct> pSubProdList = new List<SubProduct>();
                        pReader.Read();
                        ProductData pProductData;
                        // This loop runs until the reader's name is PRODUCTBTNDATA again, which is
                        // the button's end tag. Only element nodes are dispatched, and whitespace,
                        // text and other end tags are stepped over by the next read.
                        while (pReader.Name != PRODBTNDATA)
                        {
                            pReader.Read();
                            if (pReader.NodeType == XmlNodeType.Element)
                            {
                                switch (pReader.Name)
                                {
                                    case "SBMN":
                                    case "SBMO":
                                    case "SBMD":
                                    case "SBMDS":
                                    case "SBMM":
                                        // Reads the text node inside the bitmap state element into
                                        // its field, then moves past it.
                                        String pState = pReader.Name;
                                        pReader.Read();
                                        if (pState == "SBMN")
                                            pSBM.pSBMN = pReader.Value;
                                        else if (pState == "SBMO")
                                            pSBM.pSBMO = pReader.Value;
                                        else if (pState == "SBMD")
                                            pSBM.pSBMD = pReader.Value;
                                        else if (pState == "SBMDS")
                                            pSBM.pSBMDS = pReader.Value;
                                        else
                                            pSBM.pSBMM = pReader.Value;
                                        pReader.Read();
                                        break;
                                    // A SPNGN directly inside the button fills the button's PNG
                                    // state. A SPNGN inside a SUBPRODUCT is consumed in the case
                                    // below and never reaches this case.
                                    case "SPNGN":
                                        pReader.Read();
                                        pSPNGN.pSPNGN = pReader.Value;
                                        pReader.Read();
                                        break;
                                    // The sub product's name and caption come from attributes. Its
                                    // SPNGN text is expected as the first child after one
                                    // whitespace node, and the sub product's end tag is later
                                    // passed over by the outer loop.
                                    case SUBPRODUCT:
                                        SubProduct pSubProd = new SubProduct();
                                        pSubProd.pName = pReader.GetAttribute("name");
                                        pSubProd.pCaption = pReader.GetAttribute("caption");
                                        pReader.Read();
                                        pReader.Read(); // SPNGN
                                        if (pReader.NodeType == XmlNodeType.Element)
                                        {
                                            if (pReader.Name == "SPNGN")
                                            {
                                                pReader.Read();
                                                pSubProd.pSPNGN = pReader.Value;
                                                // This leaves the reader on </SPNGN>.
                                                pReader.Read();
                                            }
                                        }
                                        pSubProdList.Add(pSubProd);
                                        break;
                                }
                            }
                        }
                        // The PNG state takes precedence: if the button has SPNGN text, any bitmap
                        // values it also has are not kept. A button with neither state is not
                        // added, so xmlProdDataSerialization does not write it back.
                        if (pSPNGN.isNull() == false)
                        {
                            pProductData = new ProductData(pName, pCaption, pNavi, pInactiveOpacity, pSPNGN);
                            if (pSubProdList.Count > 0)
                                pProductData.setSubProductList(pSubProdList);
                            pList.Add(pProductData);
                        }
                        else if (pSBM.isNull() == false)
                        {
                            pProductData = new ProductData(pName, pCaption, pNavi, pInactiveOpacity, pSBM);
                            if (pSubProdList.Count > 0)
                                pProductData.setSubProductList(pSubProdList);
                            pList.Add(pProductData);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // On any exception the caller gets false, and DoFormatProductsXML then stops
                // without writing anything.
                return false;
            }
            return true;
        }

        /// <summary>
        /// utility function that merges the new DeviceInfo data that is detecting existing, and adding new data to a list container from the  
        /// parameters pListPackage and pListLocal.
        /// </summary>
        /// <param name="pListPackage"></param>
        /// <param name="pListLocal"></param>
        /// <returns></returns>
        public bool xmlDeviceInfoDataMerge(List<DeviceInfo> pListPackage, ref List<DeviceInfo> pListLocal)
        {
            // When either list is empty the method returns false and the local list is unchanged.
            if (pListPackage.Count == 0 || pListLocal.Count == 0)
                return false;

            List<DeviceInfo> pNewDev = new List<DeviceInfo>();
            bool pIsFound = false;
            // Each package device is compared with the local devices by Equals, and only the first
            // local match is considered. If detailedCompare reports the two as identical nothing
            // changes. Otherwise replaceContent updates the local object in place, so it keeps its
            // position in the list.
            foreach (DeviceInfo pDip in pListPackage)
            {
                pIsFound = false;
                foreach (DeviceInfo pDil in pListLocal)
                {
                    if (pDip.Equals(pDil) && pIsFound == false)
                    {// no replication from the same product xml file, just in case
                        pIsFound = true;
                        if (pDip.detailedCompare(pDil))
                            break;
                        pDil.replaceContent(pDip);
                        break;
                    }
                }// foreach (DeviceInfo pDil inside
                // Package devices with no local match are collected rather than added straight
                // away, because adding to pListLocal while the inner loop enumerates it would
                // throw.
                if (pIsFound == false)
                    pNewDev.Add(pDip);
            }// for pDip loop  

            // New devices go at the end, after all existing local devices.
            if (pNewDev.Count > 0)
                pListLocal.AddRange(pNewDev);
            return true;
        }

        /// <summary>
        /// utility function that merges the new product file data that is detecting existing, and adding new data to a list container from the  
        /// parameters pListPackage and pListLocal.
        /// </summary>
        /// <param name="pListPackage"></param>
        /// <param name="pListLocal"></param>
        /// <returns></returns>
        public bool xmlProductDataMerge(List<ProductData> pListPackage, ref List<ProductData> pListLocal)
        {
            // When either list is empty the method returns false and the local list is unchanged.
            if (pListPackage.Count <= 0 || pListLocal.Count <= 0)
                return false;

            List<ProductData> pNewPro = new List<ProductData>();
            bool pIsFound = false;
            bool pPNGStateNull = false;
            bool pBitmapStateNull = false; 
            foreach (ProductData pPlp in pListPackage)
            {
                pIsFound = false;
                // The state flags come from the package item. They decide whether its PNG data or
                // its bitmap data is merged into the matching local item.
                pPNGStateNull = pPlp.m_pPNGState.isNull();
                pBitmapStateNull = pPlp.m_pBitmapState.isNull();
                foreach (ProductData pPll in pListLocal)
                {
                    if (pPlp.Equals(pPll) && pIsFound == false)
                    {
                        pIsFound = true;
                        // For a PNG button, the local PNG state is replaced when it differs, and
                        // then the local sub product list is replaced when it differs. The break
                        // here means a PNG button never reaches the bitmap step below.
                        if (pPNGStateNull == false)
                        {
                            if (!pPlp.detailedPNGCompare(pPll))
                                pPll.replacePNGContent(pPlp);
                            if (pPlp.detailedSubProdCompare(pPll.m_pSubProductList))
                                break;
                            pPll.replaceSubProdContent(pPlp.m_pSubProductList);                        
                            break;
                        }
                        // For a bitmap button only the bitmap state is merged, and sub products
                        // are left as they are in the local item.
                        if (pBitmapStateNull == false && !pPlp.detailedBitmapCompare(pPll))
                        {
                            pPll.replaceBitmapContent(pPlp);
                        }
                        break;
                    }
                }// foreach (ProductData pPll
                // Unmatched package buttons are collected and appended after the loop, so the list
                // being enumerated is never changed.
                if (pIsFound == false)
                    pNewPro.Add(pPlp);
            }// foreach (ProductData pPlp

            if (pNewPro.Count > 0)
                pListLocal.AddRange(pNewPro);
            return true;
        }

        /// <summary>
        /// xmlProdDataSerialization writes data of the xmlProduct Data onto a temporary tmp filename
        /// said data comes from the parameter pList.
        /// </summary>
        /// <param name="pList">the container for the new product data</param>
        /// <returns></returns>
        public bool  xmlProdDataSerialization(List<ProductData> pList)
        {
            // The writer is declared outside the try so the catch can close it when a step fails.
            StreamWriter pProdLocTmpSWriter = null;
            try
            {
                pProdLocTmpSWriter = new StreamWriter(PRODUCT_PATH + PRODUCTTMP_FILE);
                // The template is the local Products.xml in PRODUCT_PATH, not the package file.
                // All of its lines outside button blocks are copied into the temporary file as
                // they stand.
                using (StreamReader pProdPackSReader = new StreamReader(PRODUCT_PATH + PRODUCTSPACKAGE_FILE))
                {
                    String pLine;
                    bool pIsPBLWritten = false;
                    while ((pLine = pProdPackSReader.ReadLine()) != null)
                    {
                        // At the first line that contains PRODUCTBTNDATA, the whole merged list is
                        // written once. That block and every later block are then skipped.
                        // Example: header, block A, block B, footer becomes header, every list
                        // item, footer.
                        if (pLine.IndexOf(PRODBTNDATA) >= 0)
                        {
                            if (!pIsPBLWritten)
                            {
                                pIsPBLWritten = writeProdData(pList, ref pProdLocTmpSWriter);
                                if (!pIsPBLWritten)
                                {
                                    // A failed write of the list is turned into an exception, so
                                    // the catch closes the writer and the method returns false.
                                    throw new Exception("Product Data Writing Fail");
                                }
                            }
                            // skip rest of the lines that should never be copied from PRODUCTBTNDATA to </PRODUCTBTNDATA
                            do
                            {
                                pLine = pProdPackSReader.ReadLine();
                            }while (pLine.IndexOf("/PRODUCTBTNDATA") < 0);
                        }
                        else
                        {
                            pProdLocTmpSWriter.WriteLine(pLine);
                        }
                    }
                    // The temporary file is flushed and closed on success, so File.Replace can
                    // move it.
                    pProdLocTmpSWriter.Flush();
                    pProdLocTmpSWriter.Close();
                }
            }
            catch (Exception)
            {
                if (pProdLocTmpSWriter != null)
                    pProdLocTmpSWriter.Close();
                // On failure the partly written temporary file stays on disk. DoFormatProductsXML
                // does not replace anything in that case.
                return false;
            }
            return true;
        }

        /// <summary>
        /// writeProdData writes data to a temporary product file that will be replaced with 
        /// the file Products.xml after merge with existing data.
        /// </summary>
        /// <param name="pProdLocTmpSWriter">a StreamWriter object of the temporary product file</param>
        /// <param name="pList">the list container pointer for the product data list</param>
        /// <returns></returns>
        public bool writeProdData(List<ProductData> pList, ref StreamWriter pProdLocTmpSWriter)
        {
            bool pPNGEmpty;
            bool pBitmapEmpty;
            String pNode;
            try
            {
                // Each button is written as one line per tag with fixed indentation. The text is
                // built by hand, so each value is passed through SecurityElement.Escape, which
                // turns <, >, &, " and ' into entities and keeps the attribute quoting intact.
                foreach (ProductData pPItem in pList)
                {
                    // Lines are built as text, so every value is XML-escaped as it goes in.
                    pNode = "    <PRODUCTBTNDATA ";
                    pNode += ("name=\"" + SecurityElement.Escape(pPItem.m_pName) + "\" ");
                    pNode += ("caption=\"" + SecurityElement.Escape(pPItem.m_pCaption) + "\" ");
                    pNode += ("navigate=\"" + SecurityElement.Escape(pPItem.m_pNavigate) + "\" ");
                    pNode += ("inactive_opacity=\"" + SecurityElement.Escape(pPItem.m_pInactiveOpacity) + "\">");
                    pProdLocTmpSWriter.WriteLine(pNode);
                    pBitmapEmpty = pPItem.m_pBitmapState.isNull();
                    pPNGEmpty = pPItem.m_pPNGState.isNull();
                    // When writing, the bitmap state is checked first, which is the opposite order
                    // from reading. An item holding both states gets only its bitmap elements.
                    if (pBitmapEmpty == false)
                    {
                        // Each bitmap element is left out when its string is empty. For example, a
                        // button with only SBMN and SBMO set produces just those two lines.
                        if (pPItem.m_pBitmapState.pSBMN != "")
                        {
                            pNode = "      <SBMN>";
                            pNode += SecurityElement.Escape(pPItem.m_pBitmapState.pSBMN);
                            pNode += "</SBMN>";
                            pProdLocTmpSWriter.WriteLine(pNode);
                        }
                        if (pPItem.m_pBitmapState.pSBMO != "")
                        {
                            pNode = "      <SBMO>";
                            pNode += SecurityElement.Escape(pPItem.m_pBitmapState.pSBMO);
                            pNode += "</SBMO>";
                            pProdLocTmpSWriter.WriteLine(pNode);
                        }
                        if (pPItem.m_pBitmapState.pSBMD != "")
                        {
                            pNode = "      <SBMD>";
                            pNode += SecurityElement.Escape(pPItem.m_pBitmapState.pSBMD);
                            pNode += "</SBMD>";
                            pProdLocTmpSWriter.WriteLine(pNode);
                        }
                        if (pPItem.m_pBitmapState.pSBMDS != "")
                        {
                            pNode = "      <SBMDS>";
                            pNode += SecurityElement.Escape(pPItem.m_pBitmapState.pSBMDS);
                            pNode += "</SBMDS>";
                            pProdLocTmpSWriter.WriteLine(pNode);
                        }
                        if (pPItem.m_pBitmapState.pSBMM != "")
                        {
                            pNode = "      <SBMM>";
                            pNode += SecurityElement.Escape(pPItem.m_pBitmapState.pSBMM);
                            pNode += "</SBMM>";
                            pProdLocTmpSWriter.WriteLine(pNode);
                        }
                    }
                    else if (pPNGEmpty == false)
                    {
                        if (pPItem.m_pPNGState.pSPNGN != "")
                        {
                            pNode = "      <SPNGN>";
                            pNode += SecurityElement.Escape(pPItem.m_pPNGState.pSPNGN);
                            pNode += "</SPNGN>";
                            pProdLocTmpSWriter.WriteLine(pNode);
                        }
                    }
                    // Every sub product is written with its SPNGN element, even when its text is
                    // empty.
                    if (pPItem.m_pSubProductList.Count > 0)
                    {
                        foreach (SubProduct pSubItem in pPItem.m_pSubProductList)
                        {
                            pNode = "      <SUBPRODUCT ";
                            pNode += ("name=\"" + SecurityElement.Escape(pSubItem.pName) + "\" ");
                            pNode += ("caption=\"" + SecurityElement.Escape(pSubItem.pCaption) + "\">");
                            pProdLocTmpSWriter.WriteLine(pNode);
                            pNode = "        <SPNGN>";
                            pNode += SecurityElement.Escape(pSubItem.pSPNGN);
                            pNode += "</SPNGN>";
                            pProdLocTmpSWriter.WriteLine(pNode);
                            pNode = "      </SUBPRODUCT>";
                            pProdLocTmpSWriter.WriteLine(pNode);
                        }
                    }
                    pNode = "    </PRODUCTBTNDATA>";
                    pProdLocTmpSWriter.WriteLine(pNode);
                }
            }
            catch (Exception)
            {
                // Any exception makes this method return false. xmlProdDataSerialization then
                // raises its own exception for that result.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Controller function for the reading, merging, writing of the product.xml file from both sources: merger and file.
        /// </summary>
        /// <param name="pProduct"></param>
        public void DoFormatProductsXML(string pProduct)
        {
            List<ProductData> pProductData = null;
            List<ProductData> pProductFData = null;
            bool pResRead;
            // The package products file is looked for under a UIXml subfolder of the package
            // directory.
            String pPackageProdXML = pProduct + "\\UIXml\\" + PRODUCTSPACKAGE_FILE;
            if (File.Exists(pPackageProdXML) == false)
            {
                return;
            }
            XmlReader pProdReader = XmlReader.Create(pPackageProdXML);
            pResRead = xmlProdDataDeserialization(pProdReader, out pProductData);
            pProdReader.Close();
            if (false == pResRead)
            {
                return;
            }
            // When there is no local Products.xml, pProductFData stays null and nothing is written
            // for this package.
            if (File.Exists(PRODUCT_PATH + PRODUCTSPACKAGE_FILE))
            {
                pProdReader = XmlReader.Create(PRODUCT_PATH + PRODUCTSPACKAGE_FILE);
                pResRead = xmlProdDataDeserialization(pProdReader, out pProductFData);
                pProdReader.Close();
                if (false == pResRead)
                {
                    return;
                }
            }
            bool pResMerge = false;
            if (pProductFData != null)// same to if (File.Exists(PRODUCT_PATH + PRODUCTSPACKAGE_FILE))
            {
                // As with device info, the package buttons are merged into the local list,
                // duplicates are removed, and the list is written to the temporary file. The local
                // file also serves as the line template.
                xmlProductDataMerge(pProductData, ref pProductFData);
                xmlDataValidate<ProductData>(pProductData, ref pProductFData);
                pResMerge = xmlProdDataSerialization(pProductFData);
            }
            if (pResMerge)
            {
                //// Here we write the contents of the Packages from the merger
                try
                {
                    // The temporary file replaces the local Products.xml with a backup, and the
                    // backup is removed once the replace succeeds.
                    File.Replace(PRODUCT_PATH + PRODUCTTMP_FILE, PRODUCT_PATH + PRODUCTSPACKAGE_FILE, PRODUCT_PATH + PRODUCTBAK_FILE, false);
                    File.Delete(PRODUCT_PATH + PRODUCTBAK_FILE);
                }
                catch (Exception)
                {
                    // If the replace fails the temporary file is deleted and the local
                    // Products.xml is left as it was.
                    File.Delete(PRODUCT_PATH + PRODUCTTMP_FILE);
                }
            }
        }
        #endregion

        #region << langs Deserialization, Serialization functor is > langDeserialization, langMerge, langSerialization,  >>
        /// <summary>
        /// Deserialization of the languages in the packaged profile.
        /// </summary>        
        /// <param name="pFile"> string representatioin of the read language file</param>        
        /// <param name="pLangInfo"> a reference to the class that holds the deserialized data in a container.</param>        
        /// <returns>True/False.</returns>
        public bool langDeserialization(string[] pFile, out LanguageInfo pLangInfo)
        {
            pLangInfo = new LanguageInfo();
            int iLineNum = 0;
            String pKey = "";
            String pValue = "";
            bool bKeyFound = false;
            bool bValFound = false;
            foreach (String sLine in pFile)
            {
                // iLineNum is 1-based and is counted before the null check, so a null entry still
                // takes up its position.
                iLineNum++;
                if (sLine != null)
                {// ignore the last two lines in the language txt file
                    if (iLineNum > pFile.Length-2)
                        break;
                    
                    if (iLineNum > 2)
                    {
                        if (iLineNum % 2 != 0)
                        {
                            pKey = sLine;
                            bKeyFound = true;
                        }
                        else
                        {
                            pValue = sLine;
                            bValFound = true;
                        }
                        // A pair is stored once the value line after its key has been read, and
                        // both flags are then cleared for the next pair.
                        if (bKeyFound == true)
                        {
                            if (bValFound == true)
                            {
                                try
                                {
                                    // An exception from setLangs is ignored, which drops that
                                    // pair, and reading continues with the next key.
                                    pLangInfo.setLangs(pKey, pValue);
                                }
                                catch (Exception) { }
                                pKey =  "";
                                pValue = "";
                                bKeyFound = bValFound = false;
                            }
                        }
                    }
                    else if (iLineNum == 1)
                    {
                        // The language is the text after "File ". Example: for "Translation File
                        // English", "File" is found at 12, so i is 17 and the substring is
                        // "English".
                        int i = sLine.IndexOf("File") + "File ".Length;
                        String pLanguage = sLine.Substring(i, sLine.Length - i);
                        pLangInfo.m_pLanguage = pLanguage;                       
                    }
                }
            }
            // The method always returns true, and DoFormatLangFiles ignores the result.
            return true;
        }

        /// <summary>
        /// The package containing languages loads new languages that load their key value pairs at startup
        /// from the Language dictionary, Merge.Languages is used on a dictionary to set the values of
        /// those languages which are not already defined in own definition file.
        /// </summary>
        /// <param name="pLangInfoPackage"> information from package language definition pair data.</param>
        /// <param name="pLangInfoLocal"> config source "lang" directory language info data from local</param>
        /// <returns>LanguageInfo</returns>
        public LanguageInfo langMerge(LanguageInfo pLangInfoPackage, LanguageInfo pLangInfoLocal)
        {
            // Files for different languages are never merged, and null is returned.
            // DoFormatLangFiles only calls this method for files whose languages match.
            if (pLangInfoPackage.m_pLanguage != pLangInfoLocal.m_pLanguage)
                return null;
            Dictionary<string, string> pNewLangPair = new Dictionary<string, string>();
            bool pIsFound;
            // For every package key, a local entry with the same key gets the package value when
            // the two differ. Keys missing locally are collected and added after the loop.
            foreach (KeyValuePair<string, string> pPack in pLangInfoPackage.m_pLangs)
            {
                pIsFound = false;
                foreach (KeyValuePair<string, string> pPackageLocal in pLangInfoLocal.m_pLangs)
                {
                    if (pPack.Key == pPackageLocal.Key)
                    {
                        pIsFound = true;
                        if (pPack.Value != pPackageLocal.Value)
                        {
                            // This writes into the same dictionary that the inner loop is
                            // enumerating. The break right after it stops that enumeration before
                            // another MoveNext can run.
                            pLangInfoLocal.m_pLangs[pPack.Key] = pPack.Value;
                        }
                        break;
                    }
                }// foreach (KeyValuePair<string, string> pPackageLocal
                if (!pIsFound)
                    pNewLangPair.Add(pPack.Key, pPack.Value);
            }// foreach (KeyValuePair<string, string> pPack
            if (pNewLangPair.Count > 0)
            {
                foreach (KeyValuePair<string, string> pNLP in pNewLangPair)
                {
                    // Adding the new keys here, outside both loops, keeps the dictionaries
                    // unchanged while they are being enumerated.
                    pLangInfoLocal.m_pLangs.Add(pNLP.Key, pNLP.Value);
                }
            }
            // The local object has already been changed in place, and it is passed to the
            // LanguageInfo constructor together with its language.
            return new LanguageInfo(pLangInfoLocal, pLangInfoLocal.m_pLanguage);
        }

        /// <summary>
        /// Serialization
        /// </summary>
        /// <param name="pLangInfoLocal">the language info merged file</param> 
        /// <param name="pLangTempFile">The temporary language file name where the data is stored in the local lang folder.</param> 
        public bool langSerialization(LanguageInfo pLangInfoLocal, String pLangTempFile)
        {
            try
            {
                // The file is written in the layout langDeserialization reads: header, separator,
                // key and value lines, end marker and separator. The header text puts the language
                // after "File ", so it can be read back.
                string[] pFileDetail = new string[] { "Translation File " + pLangInfoLocal.m_pLanguage, "+++++++++++++++++++++++" };
                string[] pLangs = new string[pLangInfoLocal.m_pLangs.Count * 2];
                String[] pEOF = new string[] { "END OF FILE", "+++++++++++++++++++++++" };
                // The file is created or emptied first, so the appends that follow start from
                // nothing.
                File.Create(pLangTempFile).Close();
                // Encoding.Unicode (UTF-16) matches the encoding DoFormatLangFiles uses with
                // ReadAllLines.
                File.AppendAllLines(pLangTempFile, pFileDetail, Encoding.Unicode);
                int iLine = 0;
                foreach (KeyValuePair<string, string> pPair in pLangInfoLocal.m_pLangs)
                {
                    pLangs[iLine++] = pPair.Key;
                    pLangs[iLine++] = pPair.Value;
                }
                File.AppendAllLines(pLangTempFile, pLangs, Encoding.Unicode);
                File.AppendAllLines(pLangTempFile, pEOF, Encoding.Unicode);
            }
            catch (Exception) 
            {
                // On failure the partial file is deleted, so no incomplete file is left to be
                // swapped in.
                File.Delete(pLangTempFile);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Manage library of languages is used on startup to update the the language dictionary for
        /// the main\sub products in the Synapse configurator avoiding the need to change language source code.
        /// </summary>
        /// <param name="pProduct">the source directory containing the packaged language file(s)</param>
        public void DoFormatLangFiles(String pProduct)
        {

            try
            {
                List<LanguageInfo> pPackLangList = new List<LanguageInfo>();
                List<LanguageInfo> pLocalLangList = new List<LanguageInfo>();
                LanguageInfo pLPack = null;
                LanguageInfo pLangInfo = null;

                String pLanguageDir = pProduct + "\\" + LANG_PACKAGE_PATH;
                if (!Directory.Exists(pLanguageDir))
                    return;

                // Only .txt files are read, from the package lang folder and from the local lang
                // folder. If the local folder does not exist, GetFiles throws and the outer catch
                // ends this step for the package.
                String[] pFilesIn = Directory.GetFiles(pLanguageDir, "*.txt");
                 String[] pFilesOut = Directory.GetFiles(LANG_LOCAL_PATH, "*.txt");

                if (pFilesIn.Length == 0)
                    return;
                String[] pLine;
                foreach (String pFile in pFilesIn)
                {
                    // Package files are read as UTF-16 into one LanguageInfo per file.
                    pLine = File.ReadAllLines(pFile, Encoding.Unicode);
                    langDeserialization(pLine, out pLPack);
                    pPackLangList.Add(pLPack);
                }
                // pLocalLangList is filled in the same order as pFilesOut and no entry is skipped
                // here, so index iPf into pFilesOut names the local file that pLocalLang was read
                // from.
                foreach (String tfile in pFilesOut)
                {
                    if (File.Exists(tfile))
                    {
                        pLine = File.ReadAllLines(tfile, Encoding.Unicode);
                        langDeserialization(pLine, out pLangInfo);
                        pLocalLangList.Add(pLangInfo);
                    }
                }
                
                bool pResMerge = false;
                // Each package language is merged only into the first local file with the same
                // language. A package language with no local file is not added locally.
                foreach (LanguageInfo pPackLang in pPackLangList)
                {
                    int iPf = 0;
                    foreach (LanguageInfo pLocalLang in pLocalLangList)
                    {
                        if (pPackLang.m_pLanguage == pLocalLang.m_pLanguage)
                        {// Merge and write
                            // langMerge cannot return null here, because the languages were just
                            // checked to be equal.
                            LanguageInfo pMergedLang = langMerge(pPackLang, pLocalLang);
                            // The merged result is written to "<local file>.tmp". If that fails,
                            // the inner loop stops for this package language and the local file
                            // stays unchanged.
                            pResMerge = langSerialization(pMergedLang, pFilesOut[iPf] + ".tmp");
                            if (!pResMerge)
                                break;
                            try
                            {
                                // The tmp file replaces the local language file, and the .bak file
                                // that File.Replace leaves is removed.
                                File.Replace(pFilesOut[iPf] + ".tmp", pFilesOut[iPf], pFilesOut[iPf] + ".bak", false);
                                File.Delete(pFilesOut[iPf] + ".bak");
                            }
                            catch (Exception)
                            {
                                File.Delete(pFilesOut[iPf] + ".tmp");
                            }                           
                            break;
                        }
                        // iPf counts local files in step with pLocalLangList and is reset for
                        // every package language.
                        ++iPf;
                    }// foreach (LanguageInfo pLocalLang
                }// foreach (LanguageInfo pPackLang
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// copies skin files to the local skin folder directory in the client side computer so that skins run properly
        /// should the same file be there then there is nothing to copy.
        /// </summary>
        /// <param name="pSkinFileType">file search pattern, *.bmp</param>
        /// <param name="pSkinPackPath">path of the skin given in the filename package</param>
        /// <returns>True/False</returns>
        public bool copySkinFiles(String pSkinFileType, String pSkinPackPath)
        {
            // The result stays true unless a copy or the file listing fails. A failed copy does
            // not stop the remaining files.
            bool bRetCopy = true;
            try
            {
                String[] pSkinFiles = Directory.GetFiles(pSkinPackPath, pSkinFileType);
                // When no file matches the pattern the method returns false. DoFormatSkins ignores
                // that result.
                if (pSkinFiles.Length == 0)
                    return false;
                int iSFilePack = 0;
                String pDNamePack;
                String pLocalPack;
                foreach (String pFilePack in pSkinFiles)
                {// src skin package - own skin files paths comparator loop replacing with data retrieved with 
                 // indexof limit with length appending to copyfile
                    iSFilePack = pFilePack.IndexOf(pSkinPackPath) + pSkinPackPath.Length;
                    pDNamePack = pFilePack.Substring(iSFilePack, pFilePack.Length - iSFilePack);

                    pLocalPack = SKINS_LOCAL_PATH+pDNamePack;
                    try
                    {
                        // skip existing file
                        if (!File.Exists(pLocalPack))
                        {
                            // Files that already exist locally are never copied over. The
                            // overwrite flag only matters if the file appears between the check
                            // and the copy.
                            File.Copy(pFilePack, pLocalPack, true);
                        }
                    }
                    catch (Exception)
                    {
                        // After a failed copy any partial destination is deleted and the method
                        // will return false.
                        File.Delete(pLocalPack);
                        bRetCopy = false;
                    }
                }
            }
            catch (Exception)
            {
                bRetCopy = false;
            }
            return bRetCopy;
        }

        /// <summary>
        /// Controller for the copying of the skin files for the synapse configurator providing
        /// if so the case for download text binded images, cursor, and other skin files.
        /// </summary>
        /// <param name="pProduct">path of the skin given in the filename package</param>
        public void DoFormatSkins(String pProduct)
        {
            try
            {
                // Dir path + "\skins\"
                String pSkinsPackPath = pProduct + "\\" + SKINS_PACKAGE_PATH;
                if (!Directory.Exists(pSkinsPackPath))
                    return;
                // Only these three extensions are copied, each in its own copySkinFiles call.
                String[] pSkinsTypes = new string[] { "*.bmp", "*.png", "*.cur" };
                for (int i = 0; i < pSkinsTypes.Length; ++i)
                {
                    copySkinFiles(pSkinsTypes[i], pSkinsPackPath);
                }
            }
            catch (Exception)
            {
                 
            }
        }
        #endregion
        #region << Entry - Point >>
        /// <summary>
        /// The process takes no arguments. It works on every package folder found under the merger
        /// path, one after another.
        /// </summary>
        static void Main()
        {
            try
            {
                GalnoTra pMerger = new GalnoTra();
                // If the merger folder does not exist, GetDirectories throws and the catch below
                // ends the run without doing anything.
                String[] pPackages = Directory.GetDirectories(pMerger.MERGER_PATH);
                 
                for (int j = 0; j < pPackages.Length; ++j)
                {
                        // The four steps run in this order for every package. An exception that
                        // escapes any of them ends the whole loop in the catch below, so later
                        // packages are not processed.
                        pMerger.DoFormatDevInfoXML(pPackages[j]);
                        pMerger.DoFormatProductsXML(pPackages[j]);
                        pMerger.DoFormatLangFiles(pPackages[j]);
                        pMerger.DoFormatSkins(pPackages[j]);
                }
            }
            catch (Exception)
            {
                 
            }
        }
        #endregion
    }
    #region << external references structs, classes >>
    #region << struct Device Info Editions, SKUs, ExtManifest > Editions, SKUs >>
    /// <summary>
    /// Holds the Id and MenuName of one Edition element. xmlDevInfoDeserialization sets the fields
    /// one by one, so a missing child leaves its field null.
    /// </summary>
    public struct Editions
    {
        public String pEditionId;
        public String pMenuName;
    };

    /// <summary>
    /// Holds the Id and MenuName of one SKU element, filled and written the same way as Editions.
    /// </summary>
    public struct SKUs
    {
        public String pSKUId;
        public String pMenuName;
    };
    #endregion
    #endregion
}
