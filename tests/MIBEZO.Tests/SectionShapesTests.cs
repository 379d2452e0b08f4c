using System;
using System.Linq;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using Xunit;
using static MIBEZO.Tests.TestEnvironment;

namespace MIBEZO.Tests
{
    /// <summary>
    /// Frame sections from their shape and dimensions, with their material by name; the Section
    /// Designer's shapes, their grids and material, in the project file and in shape files.
    /// </summary>
    public class SectionShapesTests
    {
        /// <summary>The concrete C25 (E 25000 MPa, nu 0.2); its index.</summary>
        static int C25(AMSAPI api, string name = "C25", double e = 25000)
        {
            int mat = api.EnsureMaterial(name, e, 0.2, 25, 0, 0);
            MaterialStoreAccess.EnsureMaterial(mat).MType = (int)MaterialKind.Concrete;
            return mat;
        }

        /// <summary>
        /// A horizontal 3 m cantilever of the section with 10 kN down at its tip; the tip's
        /// vertical movement.
        /// </summary>
        static double TipDeflection(MainForm main, AMSAPI api, int section)
        {
            int pat = api.EnsureLoadPattern("TIP-S", "Live");
            int fixedEnd = api.AddJoint(0, 0, 0, 0.01, false), tip = api.AddJoint(3, 0, 0, 0.01, false);
            api.AddFrame(fixedEnd, tip, section);
            api.SetSupport(fixedEnd, SupportType.Fixed);
            api.SetJointForce(tip, pat - 1, 0, 0, -10);
            Assert.Equal(1, main.ApiRunAnalysis());
            JointResultRange u;
            bool analysed = api.TryGetJointDisplacement(tip, "TIP-S", out u);
            main.ApiUnlockModelForEdit();
            Assert.True(analysed);
            return u.Max[2];
        }

        /// <summary>
        /// PL^3/3EI of 10 kN on 3 m of a 400 x 600 section of E 25000 MPa, with the shear part
        /// PL/(G As) the analysis adds (G = E/2.4, As = 5/6 A).
        /// </summary>
        const double HandTip = -(10 * 27 / (3 * 25e9 * 0.0072) + 10 * 3 / (25e9 / 2.4 * 0.2));

        [Fact]
        public void DefineFrameSectionsAddOfAShapeInANamedMaterialGetsItsPropertiesAndDeflectsAsByHand()
        {
            using (MainForm main = NewProject())
            {
                var api = new AMSAPI(main);
                int c25 = C25(api);
                AnswerDialog<DefineListForm>(() => Menu(main, "Define", "Frame Sections..."), list =>
                    AnswerDialog<SectionPropertyGridForm>(() => list.Controls.OfType<Button>().Single(b => b.Text == "Add...").PerformClick(), f =>
                    {
                        var s = (StructuralSection)f.Controls.OfType<PropertyGrid>().Single().SelectedObject;
                        s.Designation = "R"; s.Width = 0.4; s.Depth = 0.6; s.MaterialName = "C25";
                    }, true), true);

                StructuralSection section = SectionStoreAccess.EnsureSection(Section.Number);
                Assert.Equal(c25, section.MaterialIndex);
                // 0.4 x 0.6, 0.4 x 0.6^3 / 12, 0.6 x 0.4^3 / 12.
                Assert.Equal(0.24, section.A, 9);
                Assert.Equal(0.0072, section.I33, 9);
                Assert.Equal(0.0032, section.I22, 9);
                Assert.True(section.J > 0);
                Assert.Equal(HandTip, TipDeflection(main, api, Section.Number), 9);
            }
        }

        [Fact]
        public void DefineFrameSectionsModifyTakesTheMaterialOfTheTypedNameAndTheNewDimensions()
        {
            using (MainForm main = NewProject())
            {
                var api = new AMSAPI(main);
                int sec = api.EnsureFrameSection("R400x600", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.6, Width = 0.4 }, C25(api));
                int c30 = C25(api, "C30", 30000);
                AnswerDialog<DefineListForm>(() => Menu(main, "Define", "Frame Sections..."), list =>
                    AnswerDialog<SectionPropertyGridForm>(() => list.Controls.OfType<Button>().Single(b => b.Text == "Modify...").PerformClick(), f =>
                    {
                        var s = (StructuralSection)f.Controls.OfType<PropertyGrid>().Single().SelectedObject;
                        s.MaterialName = "c30 "; s.Depth = 0.5;
                    }, true), true);

                StructuralSection section = SectionStoreAccess.EnsureSection(sec);
                Assert.Equal(c30, section.MaterialIndex);
                // 0.4 x 0.5 and 0.4 x 0.5^3 / 12.
                Assert.Equal(0.2, section.A, 9);
                Assert.Equal(0.4 * 0.125 / 12, section.I33, 9);
            }
        }
    }
}
