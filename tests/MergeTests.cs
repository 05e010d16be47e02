/*
 * Exercises the GalnoTra merge methods against a throwaway folder tree. The constructor points the
 * merger's path fields into a fresh temp root and creates the package and local subfolders. Most
 * tests then write a local file and a package file, call one DoFormat method with the package
 * folder, and read the local result back. xUnit builds a new instance for every test and disposes
 * it afterwards, so no test sees another's files. Besides the four merges (device info, product
 * buttons, translation files, skins), the tests cover the compare helpers on DeviceInfo and
 * ProductData and the case where replacing a local file fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace GalnoTra.Tests
{
    // Each test works in its own temp folder laid out as the constructor lays out the data folder.
    public class MergeTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" form (32 hex digits, no dashes) keeps the roots of repeated or parallel
        /// runs apart. Field initializers run before the constructor body, which builds every path
        /// from this root.
        /// </summary>
        private readonly string mRoot = Path.Combine(Path.GetTempPath(), "GalnoTra" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// One merger per test instance; the constructor overwrites its path fields before any
        /// DoFormat call.
        /// </summary>
        private readonly GalnoTra mMerger = new GalnoTra();
        private readonly string mPackage;

        public MergeTests()
        {
            // Paths are joined with literal backslashes, so the layout assumes Windows separators.
            // MERGER_PATH, DEVICEINFO_PATH and PRODUCT_PATH end in a separator while
            // LANG_LOCAL_PATH and SKINS_LOCAL_PATH do not, which is why the tests add "\\" only
            // before names in the last two.
            string pDevices = Path.Combine(mRoot, "Devices");
            mMerger.MERGER_PATH = pDevices + "\\Merger\\";
            mMerger.DEVICEINFO_PATH = pDevices + "\\";
            mMerger.PRODUCT_PATH = pDevices + "\\UIXML\\";
            mMerger.LANG_LOCAL_PATH = pDevices + "\\lang";
            mMerger.SKINS_LOCAL_PATH = pDevices + "\\skins";
            // The package folder is Devices\Merger\pkg with no trailing separator, and every
            // DoFormat call in these tests receives exactly this string.
            mPackage = mMerger.MERGER_PATH + "pkg";
            // CreateDirectory also creates missing parents, so Devices, Merger and pkg come into
            // being here; the DeviceInfo.xml target folder is Devices itself, made only as a
            // parent.
            foreach (string pDir in new[] { mPackage + "\\lang", mPackage + "\\skins", mPackage + "\\UIXml",
                mMerger.PRODUCT_PATH, mMerger.LANG_LOCAL_PATH, mMerger.SKINS_LOCAL_PATH })
                Directory.CreateDirectory(pDir);
        }

        public void Dispose()
        {
            // The recursive delete also removes the .bak folders created in the replace-failure
            // test.
            Directory.Delete(mRoot, true);
        }

        private static void WriteLang(string pPath, string pLanguage, params string[] pPairs)
        {
            // For example, WriteLang(p, "German", "k1", "alt") writes six lines: the title line,
            // the plus line, k1, alt, END OF FILE and the plus line again. Keys and values
            // alternate in the order given, and the file is UTF-16 through Encoding.Unicode.
            string[] pHead = { "Translation File " + pLanguage, "+++++++++++++++++++++++" };
            string[] pEnd = { "END OF FILE", "+++++++++++++++++++++++" };
            File.WriteAllLines(pPath, pHead.Concat(pPairs).Concat(pEnd), Encoding.Unicode);
        }

        // XDocument.Save indents, as xmlDevInfoSerialization does, which the reader relies on.
        private static void WriteDevInfo(string pPath, string pDevices)
        {
            // Only the PluginDevices content varies between calls; a malformed fragment would make
            // Parse throw before any file is written.
            XDocument.Parse("<PluginInfo><AssemblyName>a.dll</AssemblyName><PluginDevices>" + pDevices
                + "</PluginDevices></PluginInfo>").Save(pPath);
        }

        /// <summary>
        /// Pad exists locally and changes in the package (home directory, a second edition, a new
        /// SKU, the auto-install flag, reordered manifests with different local files), while Mouse
        /// is new; the expected result is the package's PluginDevices element exactly, child by
        /// child and in package order.
        /// </summary>
        [Fact]
        public void DevInfoMergeKeepsEveryFieldOfChangedAndNewDevices()
        {
            WriteDevInfo(mMerger.DEVICEINFO_PATH + "DeviceInfo.xml", "<PluginDevice><Name>Pad</Name><PID>0101</PID>"
                + "<VID>5426</VID><HomeDirectory>Pad</HomeDirectory><IsVirtualDevice>false</IsVirtualDevice><OverrideDeviceList />"
                + "<Editions><Edition><Id>1</Id><MenuName>Standard</MenuName></Edition></Editions>"
                + "<AutomaticInstall>true</AutomaticInstall><ExternalManifests><ExternalManifest><ManifestName>Drivers</ManifestName>"
                + "<LocalFiles><LocalFile><Filename>c.inf</Filename></LocalFile></LocalFiles></ExternalManifest>"
                + "<ExternalManifest><ManifestName>Tools</ManifestName><LocalFiles /></ExternalManifest></ExternalManifests></PluginDevice>");
            string pPad = "<PluginDevice><Name>Pad</Name><PID>0101</PID><VID>5426</VID><HomeDirectory>Pad2</HomeDirectory>"
                + "<IsVirtualDevice>false</IsVirtualDevice><OverrideDeviceList />"
                + "<Editions><Edition><Id>1</Id><MenuName>Standard</MenuName></Edition>"
                + "<Edition><Id>2</Id><MenuName>Pro</MenuName></Edition></Editions>"
                + "<SKUs><SKU><Id>7</Id><MenuName>Basic</MenuName></SKU></SKUs><AutomaticInstall>false</AutomaticInstall>"
                + "<ExternalManifests><ExternalManifest><ManifestName>Tools</ManifestName><LocalFiles /></ExternalManifest>"
                + "<ExternalManifest><ManifestName>Drivers</ManifestName><LocalFiles>"
                + "<LocalFile><Filename>a.inf</Filename></LocalFile><LocalFile><Filename>b.sys</Filename></LocalFile>"
                + "</LocalFiles></ExternalManifest></ExternalManifests></PluginDevice>";
            string pMouse = "<PluginDevice><Name>Mouse</Name><PID>0202</PID><VID>5426</VID><HomeDirectory>Mouse</HomeDirectory>"
                + "<IsVirtualDevice>false</IsVirtualDevice><OverrideDeviceList /></PluginDevice>";
            WriteDevInfo(mPackage + "\\DeviceInfo.xml", pPad + pMouse);

            mMerger.DoFormatDevInfoXML(mPackage);

            // DisableFormatting drops the indentation Save added, so the element serializes with
            // no whitespace between tags and can be compared to the concatenated strings; empty
            // elements come out as "<OverrideDeviceList />", matching the inputs.
            Assert.Equal("<PluginDevices>" + pPad + pMouse + "</PluginDevices>",
                XDocument.Load(mMerger.DEVICEINFO_PATH + "DeviceInfo.xml").Root.Element("PluginDevices")
                    .ToString(SaveOptions.DisableFormatting));
        }

        /// <summary>
        /// Each id adds one edition or SKU whose menu name derives from the id, such as "Edition
        /// 2", so devices built from the same ids also get equal menu names.
        /// </summary>
        private static DeviceInfo Device(string pAutoInstall, string[] pEditionIds, string[] pSkuIds)
        {
            DeviceInfo pDevice = new DeviceInfo();
            pDevice.setAutoInstall(pAutoInstall);
            foreach (string pId in pEditionIds)
                pDevice.setEditions(new Editions { pEditionId = pId, pMenuName = "Edition " + pId });
            foreach (string pId in pSkuIds)
                pDevice.setSKUs(new SKUs { pSKUId = pId, pMenuName = "SKU " + pId });
            return pDevice;
        }

        [Fact]
        public void DevInfoDetailedCompareSeesEveryChange()
        {
            DeviceInfo pLocal = Device("true", new[] { "1", "2" }, new[] { "1", "2" });
            // The first pair differs only in order and must compare equal, so matching is by
            // content, not position. Each later pair changes one thing: an edition id (1 to 3), a
            // SKU id (2 to 3), or the auto-install flag. Each of these must be reported as a
            // difference.
            Assert.True(pLocal.detailedCompare(Device("true", new[] { "2", "1" }, new[] { "2", "1" })));
            Assert.False(pLocal.detailedCompare(Device("true", new[] { "3", "2" }, new[] { "1", "2" })));
            Assert.False(pLocal.detailedCompare(Device("true", new[] { "1", "2" }, new[] { "1", "3" })));
            Assert.False(pLocal.detailedCompare(Device("false", new[] { "1", "2" }, new[] { "1", "2" })));
        }

        /// <summary>
        /// The local file has a declaration, a comment and a SETTINGS element outside the buttons,
        /// and indents buttons by four spaces; the products tests expect those outer lines to stay
        /// verbatim.
        /// </summary>
        private static readonly string[] mLocalProducts = {
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>",
            "<PRODUCTS>",
            "  <!-- buttons -->",
            "    <PRODUCTBTNDATA name=\"pad\" caption=\"Pad\" navigate=\"pad.xml\" inactive_opacity=\"0.4\">",
            "      <SPNGN>pad.png</SPNGN>",
            "      <SUBPRODUCT name=\"k_wired\" caption=\"Wired\">",
            "        <SPNGN>wired.png</SPNGN>",
            "      </SUBPRODUCT>",
            "      <SUBPRODUCT name=\"k_air\" caption=\"Air\">",
            "        <SPNGN>air.png</SPNGN>",
            "      </SUBPRODUCT>",
            "    </PRODUCTBTNDATA>",
            "    <PRODUCTBTNDATA name=\"mouse\" caption=\"Mouse\" navigate=\"mouse.xml\" inactive_opacity=\"0.5\">",
            "      <SBMN>n.bmp</SBMN>",
            "      <SBMO>o.bmp</SBMO>",
            "      <SBMD>d.bmp</SBMD>",
            "      <SBMDS>ds.bmp</SBMDS>",
            "      <SBMM>m.bmp</SBMM>",
            "    </PRODUCTBTNDATA>",
            "  <SETTINGS skin=\"dark\" />",
            "</PRODUCTS>" };

        [Fact]
        public void ProductsMergeTakesPackageButtonsAndKeepsOuterLines()
        {
            File.WriteAllLines(mMerger.PRODUCT_PATH + "Products.xml", mLocalProducts);
            // The package uses two-space indent, no declaration, and packs mouse's five bitmap
            // elements on one line. The expected output shows the buttons rewritten in the local
            // file's layout. Pad takes the package caption, opacity and image, k_wired gets its
            // new caption, and k_air, absent from the package, is kept. Wheel, new, lands after
            // the last button and before SETTINGS. The ampersand stays escaped as &amp;.
            File.WriteAllLines(mPackage + "\\UIXml\\Products.xml", new[] {
                "<PRODUCTS>",
                "  <PRODUCTBTNDATA name=\"pad\" caption=\"Game &amp; Pad\" navigate=\"pad.xml\" inactive_opacity=\"0.7\">",
                "    <SPNGN>pad2.png</SPNGN>",
                "    <SUBPRODUCT name=\"k_wired\" caption=\"Wired USB\">",
                "      <SPNGN>wired.png</SPNGN>",
                "    </SUBPRODUCT>",
                "  </PRODUCTBTNDATA>",
                "  <PRODUCTBTNDATA name=\"mouse\" caption=\"Mouse\" navigate=\"mouse.xml\" inactive_opacity=\"0.5\">",
                "    <SBMN>n2.bmp</SBMN><SBMO>o.bmp</SBMO><SBMD>d.bmp</SBMD><SBMDS>ds.bmp</SBMDS><SBMM>m.bmp</SBMM>",
                "  </PRODUCTBTNDATA>",
                "  <PRODUCTBTNDATA name=\"wheel\" caption=\"Wheel\" navigate=\"wheel.xml\" inactive_opacity=\"0.8\">",
                "    <SPNGN>wheel.png</SPNGN>",
                "  </PRODUCTBTNDATA>",
                "</PRODUCTS>" });

            mMerger.DoFormatProductsXML(mPackage);

            Assert.Equal(new[] {
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>",
                "<PRODUCTS>",
                "  <!-- buttons -->",
                "    <PRODUCTBTNDATA name=\"pad\" caption=\"Game &amp; Pad\" navigate=\"pad.xml\" inactive_opacity=\"0.7\">",
                "      <SPNGN>pad2.png</SPNGN>",
                "      <SUBPRODUCT name=\"k_wired\" caption=\"Wired USB\">",
                "        <SPNGN>wired.png</SPNGN>",
                "      </SUBPRODUCT>",
                "      <SUBPRODUCT name=\"k_air\" caption=\"Air\">",
                "        <SPNGN>air.png</SPNGN>",
                "      </SUBPRODUCT>",
                "    </PRODUCTBTNDATA>",
                "    <PRODUCTBTNDATA name=\"mouse\" caption=\"Mouse\" navigate=\"mouse.xml\" inactive_opacity=\"0.5\">",
                "      <SBMN>n2.bmp</SBMN>",
                "      <SBMO>o.bmp</SBMO>",
                "      <SBMD>d.bmp</SBMD>",
                "      <SBMDS>ds.bmp</SBMDS>",
                "      <SBMM>m.bmp</SBMM>",
                "    </PRODUCTBTNDATA>",
                "    <PRODUCTBTNDATA name=\"wheel\" caption=\"Wheel\" navigate=\"wheel.xml\" inactive_opacity=\"0.8\">",
                "      <SPNGN>wheel.png</SPNGN>",
                "    </PRODUCTBTNDATA>",
                "  <SETTINGS skin=\"dark\" />",
                "</PRODUCTS>" }, File.ReadAllLines(mMerger.PRODUCT_PATH + "Products.xml"));
        }

        [Fact]
        public void ProductsMergeLeavesLocalFileWhenPackageDoesNotParse()
        {
            File.WriteAllLines(mMerger.PRODUCT_PATH + "Products.xml", mLocalProducts);
            // PRODUCTBTNDATA is never closed, so the package text is not well-formed XML; the
            // local file is expected back line for line.
            File.WriteAllText(mPackage + "\\UIXml\\Products.xml",
                "<PRODUCTS><PRODUCTBTNDATA name=\"wheel\"><SPNGN>wheel.png</SPNGN></PRODUCTS>");

            mMerger.DoFormatProductsXML(mPackage);

            Assert.Equal(mLocalProducts, File.ReadAllLines(mMerger.PRODUCT_PATH + "Products.xml"));
        }

        [Fact]
        public void MergesLeaveLocalFilesWhenReplaceFails()
        {
            string pDevInfo = mMerger.DEVICEINFO_PATH + "DeviceInfo.xml";
            string pGerman = mMerger.LANG_LOCAL_PATH + "\\German.txt";
            WriteDevInfo(pDevInfo, "<PluginDevice><Name>Pad</Name><PID>0101</PID><HomeDirectory>Pad</HomeDirectory></PluginDevice>");
            // Each package differs from its local file by one value: HomeDirectory, pad's opacity
            // 0.4 to 0.9 (0.4 appears only on the pad line), and German k1's value. This gives
            // every merge something to write.
            WriteDevInfo(mPackage + "\\DeviceInfo.xml", "<PluginDevice><Name>Pad</Name><PID>0101</PID><HomeDirectory>Pad2</HomeDirectory></PluginDevice>");
            File.WriteAllLines(mMerger.PRODUCT_PATH + "Products.xml", mLocalProducts);
            File.WriteAllLines(mPackage + "\\UIXml\\Products.xml", mLocalProducts.Select(pLine => pLine.Replace("0.4", "0.9")));
            WriteLang(pGerman, "German", "k1", "alt");
            WriteLang(mPackage + "\\lang\\German.txt", "German", "k1", "neu");
            // The text is captured before the backup folders are made, so the assertions check
            // exact content, not just that the files still parse.
            string pOldDevInfo = File.ReadAllText(pDevInfo);
            string pOldGerman = File.ReadAllText(pGerman);
            // A folder in place of each backup file makes File.Replace fail.
            foreach (string pFile in new[] { pDevInfo, mMerger.PRODUCT_PATH + "Products.xml", pGerman })
                Directory.CreateDirectory(pFile + ".bak\\x");

            // There is no try/catch around the three calls, so the test also expects none of them
            // to let the replace failure escape as an exception.
            mMerger.DoFormatDevInfoXML(mPackage);
            mMerger.DoFormatProductsXML(mPackage);
            mMerger.DoFormatLangFiles(mPackage);

            Assert.Equal(pOldDevInfo, File.ReadAllText(pDevInfo));
            Assert.Equal(mLocalProducts, File.ReadAllLines(mMerger.PRODUCT_PATH + "Products.xml"));
            Assert.Equal(pOldGerman, File.ReadAllText(pGerman));
        }

        [Fact]
        public void SubProductCompareSeesUnmatchedNames()
        {
            ProductData pLocal = new ProductData("pad", "Pad", "pad.xml", "0.4", new PNGState { pSPNGN = "pad.png" });
            pLocal.setSubProductList(new List<SubProduct> {
                new SubProduct { pName = "a", pCaption = "A" }, new SubProduct { pName = "b", pCaption = "B" } });
            // The same two sub-products in reverse order must compare equal. Swapping b for c
            // keeps the count at two but leaves a name unmatched, which must be reported as a
            // difference.
            Assert.True(pLocal.detailedSubProdCompare(new List<SubProduct> {
                new SubProduct { pName = "b", pCaption = "B" }, new SubProduct { pName = "a", pCaption = "A" } }));
            Assert.False(pLocal.detailedSubProdCompare(new List<SubProduct> {
                new SubProduct { pName = "a", pCaption = "A" }, new SubProduct { pName = "c", pCaption = "C" } }));
        }

        [Fact]
        public void LangFilesMergeIntoLocalFileOfSameLanguage()
        {
            WriteLang(mMerger.LANG_LOCAL_PATH + "\\German.txt", "German", "k1", "alt", "k2", "zwei");
            WriteLang(mPackage + "\\lang\\German.txt", "German", "k1", "neu", "k3", "drei");
            WriteLang(mPackage + "\\lang\\French.txt", "French", "k1", "un");

            mMerger.DoFormatLangFiles(mPackage);

            // Expected: k1 takes the package value "neu", k2 survives from the local file only,
            // and k3 is appended after the existing pairs, before the footer.
            Assert.Equal(new[] { "Translation File German", "+++++++++++++++++++++++", "k1", "neu", "k2", "zwei",
                "k3", "drei", "END OF FILE", "+++++++++++++++++++++++" },
                File.ReadAllLines(mMerger.LANG_LOCAL_PATH + "\\German.txt", Encoding.Unicode));
            // French has no local file, so the merge must not create one; only languages already
            // present locally receive package entries.
            Assert.False(File.Exists(mMerger.LANG_LOCAL_PATH + "\\French.txt"));
        }

        [Fact]
        public void SkinsAreCopiedWithoutOverwritingLocalFiles()
        {
            // The package holds three image types, a text file, and old.png, which also exists
            // locally. Expected: .bmp, .png and .cur are copied, .txt is skipped, and the local
            // old.png keeps its own content.
            foreach (string pName in new[] { "a.bmp", "b.png", "c.cur", "d.txt", "old.png" })
                File.WriteAllText(mPackage + "\\skins\\" + pName, "package " + pName);
            File.WriteAllText(mMerger.SKINS_LOCAL_PATH + "\\old.png", "local");

            mMerger.DoFormatSkins(mPackage);

            foreach (string pName in new[] { "a.bmp", "b.png", "c.cur" })
                Assert.Equal("package " + pName, File.ReadAllText(mMerger.SKINS_LOCAL_PATH + "\\" + pName));
            Assert.Equal("local", File.ReadAllText(mMerger.SKINS_LOCAL_PATH + "\\old.png"));
            Assert.False(File.Exists(mMerger.SKINS_LOCAL_PATH + "\\d.txt"));
        }
    }
}
