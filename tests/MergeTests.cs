using System;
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
        private readonly string mRoot = Path.Combine(Path.GetTempPath(), "GalnoTra" + Guid.NewGuid().ToString("N"));
        private readonly GalnoTra mMerger = new GalnoTra();
        private readonly string mPackage;

        public MergeTests()
        {
            string pDevices = Path.Combine(mRoot, "Devices");
            mMerger.MERGER_PATH = pDevices + "\\Merger\\";
            mMerger.DEVICEINFO_PATH = pDevices + "\\";
            mMerger.PRODUCT_PATH = pDevices + "\\UIXML\\";
            mMerger.LANG_LOCAL_PATH = pDevices + "\\lang";
            mMerger.SKINS_LOCAL_PATH = pDevices + "\\skins";
            mPackage = mMerger.MERGER_PATH + "pkg";
            foreach (string pDir in new[] { mPackage + "\\lang", mPackage + "\\skins", mPackage + "\\UIXml",
                mMerger.PRODUCT_PATH, mMerger.LANG_LOCAL_PATH, mMerger.SKINS_LOCAL_PATH })
                Directory.CreateDirectory(pDir);
        }

        public void Dispose()
        {
            Directory.Delete(mRoot, true);
        }

        private static void WriteLang(string pPath, string pLanguage, params string[] pPairs)
        {
            string[] pHead = { "Translation File " + pLanguage, "+++++++++++++++++++++++" };
            string[] pEnd = { "END OF FILE", "+++++++++++++++++++++++" };
            File.WriteAllLines(pPath, pHead.Concat(pPairs).Concat(pEnd), Encoding.Unicode);
        }

        // XDocument.Save indents, as xmlDevInfoSerialization does, which the reader relies on.
        private static void WriteDevInfo(string pPath, string pDevices)
        {
            XDocument.Parse("<PluginInfo><AssemblyName>a.dll</AssemblyName><PluginDevices>" + pDevices
                + "</PluginDevices></PluginInfo>").Save(pPath);
        }

        [Fact]
        public void DevInfoMergeKeepsEveryFieldOfChangedAndNewDevices()
        {
            WriteDevInfo(mMerger.DEVICEINFO_PATH + "DeviceInfo.xml", "<PluginDevice><Name>Pad</Name><PID>0101</PID>"
                + "<VID>5426</VID><HomeDirectory>Pad</HomeDirectory><IsVirtualDevice>false</IsVirtualDevice><OverrideDeviceList />"
                + "<Editions><Edition><Id>1</Id><MenuName>Standard</MenuName></Edition></Editions>"
                + "<AutomaticInstall>true</AutomaticInstall></PluginDevice>");
            string pPad = "<PluginDevice><Name>Pad</Name><PID>0101</PID><VID>5426</VID><HomeDirectory>Pad2</HomeDirectory>"
                + "<IsVirtualDevice>false</IsVirtualDevice><OverrideDeviceList />"
                + "<Editions><Edition><Id>1</Id><MenuName>Standard</MenuName></Edition>"
                + "<Edition><Id>2</Id><MenuName>Pro</MenuName></Edition></Editions>"
                + "<SKUs><SKU><Id>7</Id><MenuName>Basic</MenuName></SKU></SKUs><AutomaticInstall>false</AutomaticInstall>"
                + "<ExternalManifests><ExternalManifest><ManifestName>Drivers</ManifestName><LocalFiles>"
                + "<LocalFile><Filename>a.inf</Filename></LocalFile><LocalFile><Filename>b.sys</Filename></LocalFile>"
                + "</LocalFiles></ExternalManifest></ExternalManifests></PluginDevice>";
            string pMouse = "<PluginDevice><Name>Mouse</Name><PID>0202</PID><VID>5426</VID><HomeDirectory>Mouse</HomeDirectory>"
                + "<IsVirtualDevice>false</IsVirtualDevice><OverrideDeviceList /></PluginDevice>";
            WriteDevInfo(mPackage + "\\DeviceInfo.xml", pPad + pMouse);

            mMerger.DoFormatDevInfoXML(mPackage);

            Assert.Equal("<PluginDevices>" + pPad + pMouse + "</PluginDevices>",
                XDocument.Load(mMerger.DEVICEINFO_PATH + "DeviceInfo.xml").Root.Element("PluginDevices")
                    .ToString(SaveOptions.DisableFormatting));
        }

        private static DeviceInfo Device(string pAutoInstall, string[] pEditionIds, string[] pSkuIds)
        {
            DeviceInfo pDevice = new DeviceInfo();
            pDevice.setAutoInstall(pAutoInstall);
            foreach (string pId in pEditionIds)
                pDevice.setEditions(new Editions { pEditionId = pId, pMenuName = "Edition " + pId });
            foreach (string pId in pSkuIds)
                pDevice.setSKUs(new SKUs { pEditionId = pId, pMenuName = "SKU " + pId });
            return pDevice;
        }

        [Fact]
        public void DevInfoDetailedCompareSeesEveryChange()
        {
            DeviceInfo pLocal = Device("true", new[] { "1", "2" }, new[] { "1", "2" });
            Assert.True(pLocal.detailedCompare(Device("true", new[] { "2", "1" }, new[] { "2", "1" })));
            Assert.False(pLocal.detailedCompare(Device("true", new[] { "3", "2" }, new[] { "1", "2" })));
            Assert.False(pLocal.detailedCompare(Device("true", new[] { "1", "2" }, new[] { "1", "3" })));
            Assert.False(pLocal.detailedCompare(Device("false", new[] { "1", "2" }, new[] { "1", "2" })));
        }

        [Fact]
        public void LangFilesMergeIntoLocalFileOfSameLanguage()
        {
            WriteLang(mMerger.LANG_LOCAL_PATH + "\\German.txt", "German", "k1", "alt", "k2", "zwei");
            WriteLang(mPackage + "\\lang\\German.txt", "German", "k1", "neu", "k3", "drei");
            WriteLang(mPackage + "\\lang\\French.txt", "French", "k1", "un");

            mMerger.DoFormatLangFiles(mPackage);

            Assert.Equal(new[] { "Translation File German", "+++++++++++++++++++++++", "k1", "neu", "k2", "zwei",
                "k3", "drei", "END OF FILE", "+++++++++++++++++++++++" },
                File.ReadAllLines(mMerger.LANG_LOCAL_PATH + "\\German.txt", Encoding.Unicode));
            Assert.False(File.Exists(mMerger.LANG_LOCAL_PATH + "\\French.txt"));
        }

        [Fact]
        public void SkinsAreCopiedWithoutOverwritingLocalFiles()
        {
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
