/*
 * Round-trips panel, tab sheet, virtual sheet and virtual tool strip layout entries through a
 * temporary XML file and checks that every field set comes back. It then checks page-ID removal
 * and lookup on sheets, and the rules CopyInformationFromPanel follows when merging one panel into
 * another. Each test builds its own objects, so the tests share no state.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Xml.Serialization;
using Xunit;

namespace TallaTor.Tests
{
    // FlexUISettings itself cannot load under Mono (its Color field is a PresentationCore type), so
    // its panel and virtual tool strip entries are written and read back here as its Save and Load
    // do: a UTF-8 StreamWriter, and XmlSerializer.FromTypes with a UTF-8 StreamReader.
    public class LayoutSettingsTests
    {
        static T SaveAndLoad<T>(T settings)
        {
            // The "N" format gives 32 hex digits with no hyphens, so each call, even from parallel
            // tests, gets its own file name.
            string path = Path.Combine(Path.GetTempPath(), "TallaTor.Tests." + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                using (StreamWriter writer = new StreamWriter(path, false, Encoding.UTF8))
                {
                    // The array is serialized under its declared element type, so the later IsType
                    // checks confirm that PSSettings and VPSSettings entries come back as their
                    // own types.
                    new XmlSerializer(typeof(T)).Serialize(writer, settings);
                }
                // The writer's using block has already closed, so its buffered output is on disk
                // before the file is reopened.
                using (StreamReader reader = new StreamReader(path, Encoding.UTF8))
                {
                    // FromTypes returns one serializer per type passed, in the same order, so
                    // index 0 is the one for T.
                    return (T)XmlSerializer.FromTypes(new Type[] { typeof(T) })[0].Deserialize(reader);
                }
            }
            finally
            {
                // Runs even when serializing or deserializing throws, so no temp file is left
                // behind.
                File.Delete(path);
            }
        }

        [Fact]
        public void PanelSheetAndToolStripLayoutIsRestoredAfterSave()
        {
            // The en dash and umlauts in Title check that non-ASCII text survives the UTF-8 write
            // and read. UDWidthRatio is deliberately left unset.
            PSettings panel = new PSettings { ID = 7, PID = 9, Dock = FLEX_DOCKING_ALIGN.LEFT, AH = true, Hidden = false,
                Title = "Ausgabe – Übersicht", DWidthRatio = 0.25, UDLocRatio = new Point(0.5, 0.75), HistVIDs_T = new long[] { 3, 4 } };
            PSSettings tabSheet = new PSSettings { ID = 9, CIDs = new long[] { 7, 8 }, VID = new long[] { 8 }, SIndex = 1 };
            VPSSettings virtualSheet = new VPSSettings { ID = 11, CIDs = new long[] { 9 } };
            VTSSettings strip = new VTSSettings { ID = 5, PID = 11, Dock = FLEX_DOCKING_ALIGN.BOTTOM, Offset = 12.5,
                HistoricalToolBarsID = new long[] { 21, 22 } };

            PSettings[] panels = SaveAndLoad(new PSettings[] { panel, tabSheet, virtualSheet });
            VTSSettings[] strips = SaveAndLoad(new VTSSettings[] { strip });

            Assert.Equal(3, panels.Length);
            Assert.Equal(typeof(PSettings), panels[0].GetType());
            // The values are boxed into object arrays, so ID and PID must be compared as long
            // literals (7L, 9L) to be equal.
            Assert.Equal(new object[] { 7L, 9L, FLEX_DOCKING_ALIGN.LEFT, true, false, "Ausgabe – Übersicht", 0.25, new Point(0.5, 0.75) },
                new object[] { panels[0].ID, panels[0].PID, panels[0].Dock, panels[0].AH, panels[0].Hidden, panels[0].Title,
                    panels[0].DWidthRatio, panels[0].UDLocRatio });
            // UDWidthRatio was never assigned, so the test expects its NaN default to survive the
            // round trip.
            Assert.True(double.IsNaN(panels[0].UDWidthRatio));
            Assert.Equal(new long[] { 3, 4 }, panels[0].HistVIDs_T);
            PSSettings sheetBack = Assert.IsType<PSSettings>(panels[1]);
            Assert.Equal(new long[] { 7, 8 }, sheetBack.CIDs);
            Assert.Equal(new long[] { 8 }, sheetBack.VID);
            Assert.Equal(1, sheetBack.SIndex);
            Assert.Equal(new long[] { 9 }, Assert.IsType<VPSSettings>(panels[2]).CIDs);
            Assert.Equal(new object[] { 5L, 11L, FLEX_DOCKING_ALIGN.BOTTOM, 12.5 },
                new object[] { strips[0].ID, strips[0].PID, strips[0].Dock, strips[0].Offset });
            Assert.Equal(new long[] { 21, 22 }, strips[0].HistoricalToolBarsID);
        }

        // AddChildPageID and the Insert methods first reach TallaTorDockingManager.MDIParent (a WPF
        // Window), so only removing and finding pages can run under Mono.
        [Fact]
        public void SheetsRemoveAndFindPagesByIdAndPlainPanelsHaveNone()
        {
            // Both sheet kinds start from the same list with a duplicate 2, and the loop checks
            // that they behave alike.
            PSettings[] sheets = { new PSSettings { CIDs = new long[] { 1, 2, 3, 2 } }, new VPSSettings { CIDs = new long[] { 1, 2, 3, 2 } } };
            foreach (PSettings sheet in sheets)
            {
                sheet.RemoveChildPageID(2);   // only the first match goes
                sheet.RemoveChildPageID(42);  // an absent ID changes nothing
                Assert.Equal(new long[] { 1, 3, 2 }, sheet.GetChildPageIDs());
                Assert.Equal(3, sheet.GetPagesCount());
                // After removal the list is {1, 3, 2}, so the remaining 2 sits at index 2.
                Assert.Equal(2, sheet.FindPageIndex(2));
                Assert.Equal(-1, sheet.FindPageIndex(42));
                sheet.RemoveAllChildPageIDs();
                Assert.Equal(0, sheet.GetPagesCount());
                Assert.Equal(-1, sheet.FindPageIndex(1));
            }

            // A plain panel holds no child pages, so it yields an empty list and -1 from lookups.
            PSettings panel = new PSettings();
            Assert.Empty(panel.GetChildPageIDs());
            Assert.Equal(-1, panel.FindPageIndex(1));
        }

        [Fact]
        public void CopyFromPanelTakesPlaceButKeepsIdentityAndSkipsAutoHideOfVirtualSheet()
        {
            PSettings target = new PSettings { ID = 1, Title = "Target", AH = false };
            PSettings source = new PSettings { ID = 2, Title = "Source", Dock = FLEX_DOCKING_ALIGN.RIGHT, DHeightRatio = 0.4,
                PVS = true, PVID = 30, AH = true };

            // ID and Title stay the target's own, while placement, PVS, PVID and AH are taken from
            // the source.
            target.CopyInformationFromPanel(source);
            Assert.Equal(new object[] { 1L, "Target", FLEX_DOCKING_ALIGN.RIGHT, 0.4, true, 30L, true },
                new object[] { target.ID, target.Title, target.Dock, target.DHeightRatio, target.PVS, target.PVID, target.AH });

            PSettings fromSheet = new PSettings { AH = false };
            // When the source has the virtual sheet style, its AH is not copied, so the target
            // keeps false.
            fromSheet.CopyInformationFromPanel(new VPSSettings { AH = true, Style = FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET });
            Assert.False(fromSheet.AH);

            PSettings unchanged = new PSettings { Dock = FLEX_DOCKING_ALIGN.TOP };
            // A null source is ignored without throwing, and the target keeps its own Dock.
            unchanged.CopyInformationFromPanel(null);
            Assert.Equal(FLEX_DOCKING_ALIGN.TOP, unchanged.Dock);
        }
    }
}
