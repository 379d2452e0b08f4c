using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using MIBEZO.SeismicSP14;
using MIBEZO.SteelDesign;
using Xunit;

namespace MIBEZO.Tests
{
    public class LoadsTests
    {
        [Fact]
        public void SteelTensionMemberCheckMatchesHandValue()
        {
            // W shape, Ag = 0.01 m2, Fy = 345 MPa, no connection: D2(a) yielding governs,
            // phiPn = 0.9 * 345e6 * 0.01 = 3105 kN; a 1552.5 kN tension gives a ratio of 0.5.
            var section = new SteelSectionProfile
            {
                Kind = SteelShapeKind.WideFlange, Name = "W", Ag = 0.01,
                Fy = 345e6, Fu = 450e6, E = 200e9, G = 77e9,
                Depth = 0.30, FlangeWidth = 0.20, Tf = 0.02, Tw = 0.012, Hc = 0.26,
                I33 = 0.01 * 0.12 * 0.12, I22 = 0.01 * 0.05 * 0.05,
                S33 = 0.01 * 0.08, S22 = 0.01 * 0.03, Z33 = 0.01 * 0.09, Z22 = 0.01 * 0.035,
                R33 = 0.12, R22 = 0.05, J = 1.0, Cw = 1.0
            };
            var input = new SteelDesignInput { Section = section, Length = 3.0, Lb = 3.0, K22 = 1, K33 = 1, CalculateCb = false, Cb = 1 };
            var combo = new SteelComboDemand { Name = "T" };
            combo.Stations.Add(new SteelStationDemand { X = 0.0, P = 1552.5e3 });
            combo.Stations.Add(new SteelStationDemand { X = 3.0, P = 1552.5e3 });
            input.Combos.Add(combo);

            SteelDesignResult r = SteelMemberDesign.Evaluate(input);

            Assert.Equal(3105e3, r.PhiTension, 0);
            Assert.Equal(0.5, r.Ratio, 3);
            Assert.True(r.Passed);
        }

        [Fact]
        public void Sp14BaseShearOfTwoStoryBuilding()
        {
            // 8 points (A = 2 m/s2), soil I-II, T1 = 0.3 s -> beta = 2.5. Levels at 3 and 6 m, 100 t
            // each: eta = 0.6 and 1.2, S = 100 t * 2 * 2.5 * eta = 300 and 600 kN, V0 = 900 kN.
            var inp = new Sp14Input { Intensity = 8, Soil = Sp14Soil.CategoryI_II, T1 = 0.3, X = new[] { 3.0, 6.0 }, MassKg = new[] { 100e3, 100e3 } };

            Sp14Result r = Sp14EquivalentStatic.Compute(inp);

            Assert.Equal(300e3, r.Levels[0].S, 3);
            Assert.Equal(600e3, r.Levels[1].S, 3);
            Assert.Equal(900e3, r.BaseShear, 3);
            Assert.Equal(900e3 / (200e3 * 9.80665), Sp14EquivalentStatic.EquivalentUserCoefficient(r, 0.0), 9);
            // Soil III-IV moves the plateau end to 0.8 s; 7 points halves A; a zero period is refused.
            inp.Soil = Sp14Soil.CategoryIII_IV; inp.T1 = 0.6; inp.Intensity = 7;
            Assert.Equal(450e3, Sp14EquivalentStatic.Compute(inp).BaseShear, 3);
            inp.T1 = 0;
            Assert.Throws<ArgumentException>(() => Sp14EquivalentStatic.Compute(inp));
        }

        [Fact]
        public void SpectrumIsReadFromATextFile()
        {
            string path = WriteTemp("# site spectrum\r\nPeriod (s)\tSa (g)\r\n0\t0.4\r\n0.5;1.0\r\n1.0, 0.5, 5%\r\n\r\n2.0 0.25\r\n");
            List<double> t, sa;
            string error;

            Assert.True(SpectrumImportParser.TryParseFile(path, out t, out sa, out error), error);

            Assert.Equal(new[] { 0.0, 0.5, 1.0, 2.0 }, t);
            Assert.Equal(new[] { 0.4, 1.0, 0.5, 0.25 }, sa);
        }

        [Fact]
        public void MalformedSpectrumFileIsReportedNotImported()
        {
            List<double> t, sa;
            string error;

            Assert.False(SpectrumImportParser.TryParseFile(WriteTemp("Period Sa\r\nabc def\r\n0.5 x\r\n1.0 0.3\r\n"), out t, out sa, out error));
            Assert.False(string.IsNullOrEmpty(error));
            // Non-numbers that parse as doubles are no spectrum values.
            Assert.False(SpectrumImportParser.TryParseFile(WriteTemp("0 NaN\r\nInfinity 0.5\r\n1.0 0.3\r\n"), out t, out sa, out error));
            Assert.False(SpectrumImportParser.TryParseFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt"), out t, out sa, out error));
            Assert.Equal("File not found.", error);
        }

        [Fact]
        public void TimeHistoryFunctionsAreKeptOnlyByOk()
        {
            TimeHistory.Clear();
            using (var form = new TimeHistoryFunctionsForm())
            {
                form.Show();
                TimeHistory.AddDraft(TimeHistory.CreateDefault(TimeHistory.Sine));
                ((Button)form.CancelButton).PerformClick();
            }
            Assert.Equal(0, TimeHistory.Count);
            using (var form = new TimeHistoryFunctionsForm())
            {
                form.Show();
                TimeHistory.AddDraft(TimeHistory.CreateDefault(TimeHistory.Sine));
                ((Button)form.AcceptButton).PerformClick();
            }
            Assert.Equal(1, TimeHistory.Count);
            // The spectra dialog lists the committed functions again.
            TimeHistory.BeginEdit();
            Assert.Equal("Func1", TimeHistory.DraftName(0));
            TimeHistory.Clear();
        }

        static string WriteTemp(string text)
        {
            string path = Path.Combine(Path.GetTempPath(), "mibezo-tests", Guid.NewGuid().ToString("N") + ".txt");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }
    }
}
