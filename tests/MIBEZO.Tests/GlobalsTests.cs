/*
 * Checks two global display settings. Property-grid captions must follow Myglobals.TheLanguage,
 * and DisplayUnits must convert only the quantities whose units were set. Each test restores what
 * it changed in a finally block, so other tests still see the saved language and the factory
 * units.
 */
using System.ComponentModel;
using Xunit;

namespace MIBEZO.Tests
{
    public class GlobalsTests
    {
        [Fact]
        public void PropertyGridNamesFollowTheInterfaceLanguage()
        {
            int saved = Myglobals.TheLanguage;
            try
            {
                // The descriptor is fetched once, yet its DisplayName changes with each language
                // set below, so the caption is looked up afresh on every read.
                PropertyDescriptor p = TypeDescriptor.GetProperties(typeof(FrameGeometryPropertyModel))["EndIJoint"];
                Myglobals.TheLanguage = (int)AmsLanguage.English;
                Assert.Equal("End I Joint", p.DisplayName);
                Myglobals.TheLanguage = (int)AmsLanguage.Arabic;
                Assert.Equal("العقدة I", p.DisplayName);
                Myglobals.TheLanguage = (int)AmsLanguage.Russian;
                Assert.Equal("Узел I", p.DisplayName);
            }
            finally
            {
                Myglobals.TheLanguage = saved;
            }
        }

        [Fact]
        public void DisplayUnitsConvertTheChosenQuantityOnly()
        {
            DisplayUnits.EnsureLoaded();
            try
            {
                DisplayUnits.Set(DisplayQty.Force, "", "N", "", 1, 1, 0.0);
                DisplayUnits.Set(DisplayQty.Stress, "m", "kN", "", 0, 1, 0.0);
                // Worked numbers: a force of 5.0 in baseline units shows as 5000.0 N, and a stress
                // of 2.5 shows as 2500.0 and converts back exactly to 2.5, a factor of 1000 each
                // way.
                Assert.Equal(5000.0, DisplayUnits.FromBaseline(DisplayQty.Force, 5.0), 9);
                Assert.Equal(2500.0, DisplayUnits.FromBaseline(DisplayQty.Stress, 2.5), 9);
                Assert.Equal(2.5, DisplayUnits.ToBaseline(DisplayQty.Stress, 2500.0), 12);
                // A quantity left at its factory units is shown as stored.
                Assert.Equal(7.25, DisplayUnits.FromBaseline(DisplayQty.Moment, 7.25));
            }
            finally
            {
                DisplayUnits.ResetFactory();
            }
        }
    }
}
