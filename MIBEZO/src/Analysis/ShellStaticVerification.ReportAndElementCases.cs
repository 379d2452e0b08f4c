/*
 * Runs small numerical checks on a shell element stiffness routine and on an assembled shell
 * model, then renders the results as a fixed-width text report. Each case method builds a
 * stiffness matrix or solves a model and reduces it to one scalar. It hands that scalar and a
 * reference value to Add, which computes the relative error, decides pass or fail against a
 * per-case limit and appends a FrameVerifyCase to the caller's list. Several checks encode a
 * yes/no condition as 1 or 0 against a reference of 1, so they pass only when the condition holds.
 * FormatReport then walks the filled list once, printing one line per case and a pass tally.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MIBEZO.Analysis
{
    public static partial class ShellStaticVerification
    {
        /// <summary>
        /// Reads every case in list order and returns a multi-line string without changing cases.
        /// An empty list yields only the header lines and "Summary: 0/0 passed", while a null list
        /// throws when the loop starts.
        /// </summary>
        public static string FormatReport(IList<FrameVerifyCase> cases)
        {
            var sb = new StringBuilder();
            sb.AppendLine("AMS Shell-static verification Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0Р‹Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ№Р\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРІвЂћСћ Phase A (Shell-Thin plate assembled)");
            sb.AppendLine(
                "Kernel: Allman membrane+drilling 12; plate = Kirchhoff ACM (Thin) or Mindlin (Thick).");
            sb.AppendLine(
                "Product: wall MType 0/1/2 Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІР‚С”Р\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРІР‚С” plate on; MType 3 Membrane / 4 Layered Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІР‚С”Р\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРІР‚С” membrane only.");
            sb.AppendLine(
                "Mesh: Wall Auto Mesh writes ShellMesh before analysis; analysis does not remesh.");
            sb.AppendLine();
            int pass = 0;
            foreach (FrameVerifyCase c in cases)
            {
                if (c.Pass)
                {
                    pass++;
                }
                // Invariant culture keeps the decimal point and exponent form the same on every
                // machine. E4 prints four decimals in scientific form, and P2 multiplies by 100,
                // so a RelError of 0.0123 shows as 1.23 %. A null Note prints as empty.
                sb.AppendLine(string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}  {1,-8}  {2,-42}  {3,-22}  computed={4,12:E4}  ref={5,12:E4}  err={6,8:P2}  {7}",
                    c.Pass ? "PASS" : "FAIL",
                    c.Id,
                    c.Name,
                    c.Quantity,
                    c.Computed,
                    c.Reference,
                    c.RelError,
                    c.Note ?? ""));
            }

            sb.AppendLine();
            // The total comes from cases.Count, so the tally is the number of passes over all
            // listed cases.
            sb.AppendLine(string.Format(
                CultureInfo.InvariantCulture,
                "Summary: {0}/{1} passed",
                pass,
                cases.Count));
            return sb.ToString();
        }

        /// <summary>
        /// Computes the relative error |computed − reference| / |reference| and marks the case
        /// passed when that error is at most limit, which defaults to 0.05. Example: computed
        /// 1.05e-5 against reference 1.0e-5 gives 0.05 and passes on the default.
        /// </summary>
        private static void Add(
            List<FrameVerifyCase> list,
            string id,
            string name,
            string qty,
            double computed,
            double reference,
            string note,
            double limit = 0.05)
        {
            double rel;
            // A reference below 1e-18 in magnitude cannot be divided by, so the error collapses to
            // 0 or 1. Because max(1, |computed|) is at least 1, the test reduces to |computed| <
            // 1e-8. Computed 5e-9 gives 0 and passes, while computed 1e-6 gives 1 and fails any
            // limit below 1.
            if (Math.Abs(reference) < 1e-18)
            {
                rel = Math.Abs(computed) < 1e-8 * Math.Max(1.0, Math.Abs(computed)) ? 0.0 : 1.0;
            }
            else
            {
                rel = Math.Abs(computed - reference) / Math.Abs(reference);
            }

            list.Add(new FrameVerifyCase
            {
                Id = id,
                Name = name,
                Quantity = qty,
                Computed = computed,
                Reference = reference,
                RelError = rel,
                Pass = rel <= limit,
                Note = note
            });
        }

        /// <summary>
        /// Case1UniaxialMembrane repeats E = 30e9 and thickness 0.2 as locals for its closed-form
        /// reference. Changing the values here without changing those locals breaks that check. Nu
        /// is 0, so the uniaxial formula needs no Poisson correction.
        /// </summary>
        private static ShellSectionProps Conc(bool plate)
        {
            return new ShellSectionProps
            {
                E = 30e9,
                Nu = 0.0,
                Thickness = 0.2,
                IncludePlate = plate
            };
        }

        // Single assembled shell: product mesh path uses 24 + span=2
        private static void Case1UniaxialMembrane(List<FrameVerifyCase> list)
        {
            // nu=0 → ux=F L/(EA)
            double L = 1.0;
            // The expected extension uses span = 2L and area 2·h·tk: N·span/(E·A) =
            // 100e3·2/(30e9·0.4) ≈ 1.667e-5. These factors of two belong to the reference value,
            // not to the model built below.
            double h = 1.0;
            double tk = 0.2;
            double E = 30e9;
            double N = 100e3;
            ShellSectionProps sec = Conc(false);
            ShellStaticModel m = Rectangle(L, h, sec);
            // Nodes 2 and 3 get all six flags set. Nodes 0 and 1 leave only the first flag false,
            // which is direction 0, the direction in which the load is applied below.
            m.Fix(2, true, true, true, true, true, true);
            m.Fix(3, true, true, true, true, true, true);
            m.Fix(0, false, true, true, true, true, true);
            m.Fix(1, false, true, true, true, true, true);
            // The total N is split equally between the two loaded nodes, so their sum is N.
            m.AddNodalForce(0, 0, N / 2.0);
            m.AddNodalForce(1, 0, N / 2.0);
            m.Solve();
            double span = 2.0 * L;
            double Ai = 2.0 * h * tk;
            double exp = N * span / (E * Ai);
            // The result is the mean of component 0 at the two loaded nodes. The 0.15 limit passed
            // to Add is looser than the 5% default.
            double got = 0.5 * (m.U(0, 0) + m.U(1, 0));
            Add(list, "S1a", "Rectangle uniaxial (nu=0)", "ux right", got, exp, "FL/EA, Allman+hourglass", 0.15);
        }

        private static void Case2DrillingPresent(List<FrameVerifyCase> list)
        {
            // Diagonal entries 5, 11, 17 and 23 are the last entry of each of four six-entry
            // blocks. The check passes only when their summed magnitude is positive: Add gets 1
            // against a reference of 1 with limit 1e-12, and a zero sum gives an error of 1.
            double[,] k = new double[24, 24];
            ShellLocalStiffness.FillQuad24(k, 1, 1, 30e9, 0.2, 0.2, false, true,
                -1, -1, -1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1);
            double sum = Math.Abs(k[5, 5]) + Math.Abs(k[11, 11]) + Math.Abs(k[17, 17]) + Math.Abs(k[23, 23]);
            Add(list, "S2a", "Allman drilling on 24 pack", "Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ№Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІР‚СњР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В¬ |K_rz|", sum > 0 ? 1 : 0, 1.0, "in-plane rotation stiffness", 1e-12);
        }

        private static void Case3ProductOmitsPlate(List<FrameVerifyCase> list)
        {
            double[,] k = new double[24, 24];
            ShellLocalStiffness.FillQuad24(k, 1, 1, 30e9, 0.2, 0.2, false, true,
                -1, -1, -1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1);
            // Sums the magnitudes of diagonal entries 2, 8, 14 and 20, the third entry of each
            // six-entry block. The reference is 0, so Add takes its near-zero branch and the case
            // passes only when this sum is below 1e-8.
            double sum = 0;
            for (int g = 0; g < 4; g++)
            {
                sum += Math.Abs(k[6 * g + 2, 6 * g + 2]);
            }
            Add(list, "S3a", "Membrane pack (includePlate=false)", "Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ№Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІР‚СњР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В¬ |K_uz|", sum, 0.0, "MType=3 Membrane", 1e-12);
        }

        private static void Case4PlateWouldStiffenW(List<FrameVerifyCase> list)
        {
            double[,] kReal = new double[24, 24];
            double[,] kThin = new double[24, 24];
            // The two fills differ only in the first boolean argument. The check passes when
            // setting it true makes |K[2,2]| strictly larger than leaving it false.
            ShellLocalStiffness.FillQuad24(kReal, 1, 1, 30e9, 0.2, 0.2, false, true,
                -1, -1, -1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1);
            ShellLocalStiffness.FillQuad24(kThin, 1, 1, 30e9, 0.2, 0.2, true, true,
                -1, -1, -1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1);
            double wOff = Math.Abs(kReal[2, 2]);
            double wOn = Math.Abs(kThin[2, 2]);
            Add(list, "S4a", "Shell-Thin packs plate into 24", "|K_uz| with plate", wOn > wOff ? 1 : 0, 1.0, "live ShearWallAnalysis3 when MType Thin/Thick", 1e-12);
            double[,] p = new double[12, 12];
            // A separate 12 by 12 matrix is filled, and the case passes when its first diagonal
            // entry is nonzero.
            ShellLocalStiffness.FillPlate12(p, 1, 1, 30e9, 0.2, 0.2, -1, 1, 1, 1, 1, 1);
            Add(list, "S4b", "Plate 12Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРЎв„ў12 exists", "|K_w| node0", Math.Abs(p[0, 0]) > 0 ? 1 : 0, 1.0, "Mindlin Cb+Cs", 1e-12);
        }

        private static void Case5RigidUx(List<FrameVerifyCase> list)
        {
            double[,] k = new double[24, 24];
            ShellLocalStiffness.FillQuad24(k, 1, 1, 30e9, 0.2, 0.2, false, true,
                -1, -1, -1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1);
            // Multiplies K by a vector holding 1 at entry 0 of each six-entry block, which selects
            // columns 0, 6, 12 and 18. The absolute values of the 24 resulting row sums go into r,
            // while m tracks the largest |K| entry for scaling.
            double r = 0, m = 0;
            for (int i = 0; i < 24; i++)
            {
                double s = 0;
                for (int g = 0; g < 4; g++)
                {
                    s += k[i, 6 * g + 0];
                }
                r += Math.Abs(s);
                for (int j = 0; j < 24; j++)
                {
                    m = Math.Max(m, Math.Abs(k[i, j]));
                }
            }
            // The ratio r/m does not depend on the scale of K, and an all-zero matrix reports 0
            // instead of dividing by zero. With a reference of 0, the case passes only when r/m is
            // below 1e-8, through Add's near-zero branch.
            Add(list, "S5a", "Rigid ux translation", "||KР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0Р†Р\u00A0вЂљРЎвЂєР\u00A0РЋРЎвЂєР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В·1_ux|| / |K|", m == 0 ? 0 : r / m, 0.0, "membrane rigid-body (hourglass residue)", 1e-8);
        }
    }
}
