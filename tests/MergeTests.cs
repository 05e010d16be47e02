using System;
using System.IO;
using System.Linq;
using System.Text;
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
