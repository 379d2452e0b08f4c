/*
 * Keeps static state shared across the program and builds the stress-strain curves of its
 * materials. It holds, among other things, analysis result arrays, drawing values, default
 * material IDs and design limits. The curve methods read each material's properties through
 * MaterialStoreAccess and fill fixed shared buffers. When given a nonzero material number, they
 * then copy those points into that material's Curves. CalculateStressStrainDiagrams loops over
 * every material and sends each one to the steel or the concrete builder by its MType. The
 * confined-section methods derive a confined concrete curve from tie, bar and cover data: one
 * stores it on the concrete material, the other keeps it only in the shared buffers and the ToDraw
 * fields.
 */
using System;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
   /// <summary>
   /// Every member is static, so a value written by one caller stays visible to all later callers
   /// until it is overwritten; the curve methods reuse the same buffers on every call.
   /// </summary>
   internal class Globals
   {
		public static int CasesNumberAll;
		public static int PatternsNumberAll;
		public static double[] ForcePush;
		public static double[] BaseShearPush;
		public static double[] LoadFactorPush;
		public static double[] DispalcementPush;
		public static int[] PushHingeLevelI;
		public static int[] PushHingeLevelJ;
		public static int[,] PushHingeLevelIByStep;
		public static int[,] PushHingeLevelJByStep;
		public static int PushHingeStationCount;
		public static int[] PushHingeStationStoreFrame;
		public static double[] PushHingeStationRelS;
		public static int[] PushHingeStationJoint;
		public static int[] PushHingeStationLevel;
		public static int[,] PushHingeStationLevelByStep;
		public static double[,] PushHingeStationU;
		public static double[,,] PushHingeStationUByStep;
		public static int PushHingeCountIO;
		public static int PushHingeCountLS;
		public static int PushHingeCountCP;
		public static int PushHingeCountCollapse;
		public static double PushPerfDispMm;
		public static double PushPerfForce;
		public static double PushTargetDispMm;
		public static double PushFundamentalTe;
		public static bool PushPerfOk;
		public static string PushPerfSummary = "";

		/// <summary>
		/// Of the ToDraw values, only strainCucToDraw, fccToDraw, fccuToDraw, strainCCToDraw and
		/// EsecToDraw are written in this class, by ConfinedRectangularSectionToPlot.
		/// </summary>
		public static double strainCucToDraw;
		public static double fccToDraw;
		public static double fccuToDraw;
		public static double strainCCToDraw;
		public static double EsecToDraw;
		public static double fybarToDraw;
		public static double ESToDraw;
		public static double fybaruToDraw;
		public static double strainfyToDraw;
		public static double strainShToDraw;
		public static double strainSuToDraw;
		public static double fcToDraw;
		public static double StrainAtFCToDraw;
		public static double StrainUltimateCToDraw;
		public static double ECToDraw;
		public static int ConcreteIsConfinedToDraw;
		public static int SelectedMaterialToDraw;

		public static int DefaultConcreteMaterialID;
		public static int DefaultSteelMaterialID;
		public static int DefaultSteelMaterial2ID;
		public static int DefaultBarSize;
		public static int DefaultTieSize;

		public static int[,,] StoryMaxDisN;
		public static double[,,] StoryMaxDis;
		public static double[,,] StoryAvgDis;
		public static int[,,] StoryDriftN;
		public static double[,,] StoryDrift;
		public static double[,,] StoryAvgDrift;
		public static double[,] PStoryForcesT;
		public static double[,] PStoryForcesB;
		public static double[,] VxStoryForcesT;
		public static double[,] VxStoryForcesB;
		public static double[,] VyStoryForcesT;
		public static double[,] VyStoryForcesB;
		public static double[,] TStoryForcesT;
		public static double[,] TStoryForcesB;
		public static double[,] MxStoryForcesT;
		public static double[,] MxStoryForcesB;
		public static double[,] MyStoryForcesT;
		public static double[,] MyStoryForcesB;
		public static double[,] PNodeReactionsD;
		public static double[,,] PNodeReactions;
		public static double[,,] PNodeReactionsB;
		public static double[,,] UDispAllPattern;
		public static double[,,] UDriftAllPattern;
		public static double[,] UDispAll;
		public static double[,,] UDispAllPattern_Shell;
		public static double[,] UDispAll_Shell;
		public static double[,,] ShellForceElem;
		public static double[,] ShellForceJoint;
		public static bool[] ShellForceHasElem;
		public static double[,] ShellForceDisp;
		public static double[,,] ShellStrainElem;
		public static double[,] ShellStrainJoint;
		public static int ShellForceMeshKey = -1;

		public static double[,] SectionBar;
		public static double[,] FIBER;
		// Points of the materials' stress-strain curves, as many as the moment-curvature pass
		// reads when none are set.
		public static int StressStrainPointsConcrete = 20;
		public static int StressStrainPointsSteel = 20;
		public static double[,] PaL;
		public static double[,] Mom;
		public static double[,] Mom2;
		public static double[,] Mom3;
		public static double[] angle;
		public static double[] angle1;

		// Until the design preferences are applied, the column design runs on the ACI 318 pack
		// (codeNo 0) with 24 interaction curves of 10 points each.
		public static int InteractionCurveNO = 24;
		public static int InteractionPointNO = 10;
		public static double FiTensionControlled = 0.9;
		public static double FiCompressionControlledT = 0.65;
		public static double FiCompressionControlledS = 0.75;
		public static double MinimumRatioOfReinforcing = 0.01;
		public static double MaximumRatioOfReinforcing = 0.08;
		public static double MinimumSpacingOfReinforcing;
		public static double MaximumSpacingOfReinforcing = 300.0;
		public static int InteractionCurveNOd = 24;
		public static int InteractionPointNOd = 10;
		public static double FiTensionControlledd;
		public static double FiCompressionControlledTd;
		public static double FiCompressionControlledSd;
		public static double MinimumRatioOfReinforcingd;
		public static double MaximumRatioOfReinforcingd;
		public static double MinimumSpacingOfReinforcingd;
		public static double MaximumSpacingOfReinforcingd;

		public static double[,] Ke = new double[3, 6];
		public static double[,] Ked = new double[3, 6];
		public static double Sectionfc = 0d;
		public static double fybar1 = 0d;
		public static double secH1 = 0d;
		public static double secB1 = 0d;
		public static double secC1 = 0d;
		public static double secD1 = 0d;
		public static double ES1 = 0d;
		public static int SectionBarsNumber = 0;
		public static double dbar1 = 0d;
		public static int Secsegment = 0;
		public static int codeNo = 0;
		public static int StressTypeC = 1;
		public static int StressTypeS = 1;
		public static int angleNo = 0;
		public static int secType = 0;
		public static int StressType = 1;
		/// <summary>
		/// These are working buffers of 100 entries each. The concrete curve uses indices 0 to
		/// points+4, the steel curve 0 to points+3 and the confined plot up to points+4, so the
		/// point counts must stay at or below 95 to fit.
		/// </summary>
		public static double[] StressV = new double[100];
		public static double[] StrainV = new double[100];
		public static double[] StressVc = new double[100];
		public static double[] StrainVc = new double[100];
		public static double[] StressVs = new double[100];
		public static double[] StrainVs = new double[100];
		public static double ET = 0d;
		public static double UNfac = 0d;
		public static double UNfacL = 0d;
		public static double UNfacF = 0d;
		public static double UNfacSeg = 0d;
		public static int selectchart = 0;

		public Globals()
		{
		}

		/// <summary>
		/// Material indices run from 1 to Material.Number inclusive. MType 0 and 2 get a steel
		/// curve, MType 1 gets a concrete curve, and any other type gets none. The zero arguments
		/// are overwritten from the stored material because the index is nonzero.
		/// </summary>
		public static void CalculateStressStrainDiagrams()
		{
			for (int materialIndex = 1; materialIndex <= Material.Number; materialIndex++)
			{
				if (MaterialStoreAccess.EnsureMaterial(materialIndex).MType == 0 || MaterialStoreAccess.EnsureMaterial(materialIndex).MType == 2)
				{
					SteelStressStrain(materialIndex, 0d, 0d, 0d, 0d, 0d, 0d, 0d);
				}
				if (MaterialStoreAccess.EnsureMaterial(materialIndex).MType == 1)
				{
					ConcreteStressStrain(materialIndex, 0d, 0d, 0d, 0d);
				}
			}
		}

		/// <summary>
		/// With a nonzero MaterialNo, the four arguments are replaced by the stored values, or by
		/// zero if the material is not found, and the curve is copied into the material. With
		/// MaterialNo 0, the arguments are used as given and only StrainV/StressV are filled.
		/// </summary>
		public static void ConcreteStressStrain(int MaterialNo, double strainC0, double strainCu, double fc0, double ETm)
		{
			if (MaterialNo != 0)
			{
				StructuralMaterial material;
				bool found = MaterialStoreAccess.TryGetMaterial(MaterialNo, out material) && material != null;
				strainC0 = found ? material.StrainAtFC : 0d;
				strainCu = found ? material.StrainUltimateC : 0d;
				fc0 = found ? material.fc : 0d;
				ETm = found ? material.Elastisity : 0d;
			}

			int points = StressStrainPointsConcrete;

			// Tension branch
			double tensileStress = 0.125 * fc0;
			double crackingStrain = tensileStress / ETm;
			double ultimateTensileStrain = crackingStrain + tensileStress * 0.0004;
			StressV[0] = 0d;
			StrainV[0] = -ultimateTensileStrain;
			StressV[1] = -tensileStress;
			StrainV[1] = -crackingStrain;
			StressV[2] = 0d;
			StrainV[2] = 0d;

			// Compression branch
			double strainStep = strainCu / (points + 2);
			double secantModulus = fc0 / strainC0;
			// Example: fc0=30, strainC0=0.002, ETm=25000 gives a secant modulus of 15000 and
			// r=2.5. At strain equal to strainC0 the ratio is 1, so the stress is fc0·r/r=fc0, and
			// the curve peaks exactly at strainC0.
			double r = ETm / (ETm - secantModulus);
			for (int p = 3; p <= points + 3; p++)
			{
				StrainV[p] = (p - 2) * strainStep;
				double strainRatio = StrainV[p] / strainC0;
				if (StrainV[p] < 2d * strainC0)
				{
					StressV[p] = fc0 * r * strainRatio / (r - 1d + Math.Pow(strainRatio, r));
				}
				else
				{
					StressV[p] = 2d * fc0 * r * (strainCu - StrainV[p]) / ((r - 1d + Math.Pow(2d, r)) * (strainCu - 2d * strainC0));
				}
			}
			StrainV[points + 4] = strainCu;
			StressV[points + 4] = 0d;

			// EnsureMaterial is used here, so the copy of indices 0..points+4 targets the material
			// even if the earlier TryGetMaterial did not find it.
			if (MaterialNo != 0)
			{
				var curves = MaterialStoreAccess.EnsureMaterial(MaterialNo).Curves;
				for (int u = 0; u <= points + 4; u++)
				{
					curves.StrainV[u] = StrainV[u];
					curves.StressV[u] = StressV[u];
				}
			}
		}

		/// <summary>
		/// A nonzero MaterialNo works as in the concrete builder: arguments come from the stored
		/// material and the result is copied back. The curve is elastic to yield, flat to strainSh,
		/// hardening to (strainSu, fybaru), then a tail that depends on the final slope.
		/// </summary>
		public static void SteelStressStrain(int MaterialNo, double strainSu, double strainSh, double strainSy, double fybar, double fybaru, double ES, double finalslop)
		{
			int points = StressStrainPointsSteel;

			if (MaterialNo != 0)
			{
				StructuralMaterial material;
				bool found = MaterialStoreAccess.TryGetMaterial(MaterialNo, out material) && material != null;
				strainSu = found ? material.StrainAtMaximumStress : 0d;
				strainSh = found ? material.StrainAtHardining : 0d;
				strainSy = (found ? material.MinYeildFy : 0d) / (found ? material.Elastisity : 0d);
				fybar = found ? material.MinYeildFy : 0d;
				fybaru = found ? material.UltimateStress : 0d;
				ES = found ? material.Elastisity : 0d;
				finalslop = found ? material.FinalSlope : 0d;
			}

			// The first three points are the origin, the yield point and the end of the yield
			// plateau at strainSh, where the stress is still fybar.
			StressVs[0] = 0d;
			StrainVs[0] = 0d;
			StressVs[1] = fybar;
			StrainVs[1] = strainSy;
			StressVs[2] = fybar;
			StrainVs[2] = strainSh;

			// Strain hardening branch
			double hardeningRange = strainSu - strainSh;
			// m makes the hardening curve start and end on the given stresses. At zero hardening
			// strain the formula gives fybar·2/2=fybar. Substituting m, the value at
			// hardeningStrain=hardeningRange simplifies to exactly fybaru.
			double m = (fybaru / fybar * Math.Pow(30d * hardeningRange + 1d, 2d) - 60d * hardeningRange - 1d) / (15d * Math.Pow(hardeningRange, 2d));
			// With points=20, the step is hardeningRange/18 and n=3..19 covers 1/18 to 17/18 of
			// the range. Index 20 is then set directly to (strainSu, fybaru).
			double strainStep = hardeningRange / (points - 2);
			for (int n = 3; n < points; n++)
			{
				StrainVs[n] = (n - 2) * strainStep + strainSh;
				double hardeningStrain = StrainVs[n] - strainSh;
				StressVs[n] = fybar * ((m * hardeningStrain + 2d) / (60d * hardeningStrain + 2d) + hardeningStrain * (60d - m) / (2d * Math.Pow(30d * hardeningRange + 1d, 2d)));
			}
			StrainVs[points] = strainSu;
			StressVs[points] = fybaru;

			// A negative final slope adds a point at half the ultimate stress, further along by
			// StressVs[points]/(|slope|·ES)/2. Example: 600/(0.01·200000)/2=0.15. A zero or
			// positive slope drops straight to zero stress at strainSu.
			if (finalslop < 0d)
			{
				StressVs[points + 1] = StressVs[points] / 2d;
				StrainVs[points + 1] = StrainVs[points] + StressVs[points] / (Math.Abs(finalslop) * ES) / 2d;
			}
			else
			{
				StressVs[points + 1] = 0d;
				StrainVs[points + 1] = StrainVs[points];
			}
			StressVs[points + 2] = 0d;
			StrainVs[points + 2] = StrainVs[points + 1];
			// The last zero-stress point reaches 2·strainSu, so strains past the drop still find a
			// point with zero stress.
			StressVs[points + 3] = 0d;
			StrainVs[points + 3] = 2d * strainSu;

			if (MaterialNo != 0)
			{
				var curves = MaterialStoreAccess.EnsureMaterial(MaterialNo).Curves;
				for (int r = 0; r <= points + 3; r++)
				{
					curves.StrainVs[r] = StrainVs[r];
					curves.StressVs[r] = StressVs[r];
				}
			}
		}

		/// <summary>
		/// Nothing happens unless the line, bar and shape counts are all positive. The confined
		/// curve goes into the concrete material's StrainVc/StressVc, alongside its unconfined
		/// curve, and its peak and ultimate strains into StrainAtFCC and StrainUltimateCC.
		/// </summary>
		public static void ConfinedRectangularSection(int RecShapeNumber, int RecBarsNumber, int BarsNumber, int MaterialNoC, int MaterialNoS, double Height, double Width, int[] RecLineBarTIEDR, double[] RecLineBarTIESh, double[] BarDR, double[,] RecShapeEDCoverR)
		{
			if (RecBarsNumber > 0 && BarsNumber > 0 && RecShapeNumber > 0)
			{
				int points = StressStrainPointsConcrete;

				StructuralMaterial concrete;
				bool concreteFound = MaterialStoreAccess.TryGetMaterial(MaterialNoC, out concrete) && concrete != null;
				double finalSlopeC = concreteFound ? concrete.FinalSlopeC : 0d;
				double finalSlope = Math.Abs(finalSlopeC);
				double strainC0 = concreteFound ? concrete.StrainAtFC : 0d;
				double fc0 = concreteFound ? concrete.fc : 0d;
				double elasticity = concreteFound ? concrete.Elastisity : 0d;

				StructuralMaterial steel;
				bool steelFound = MaterialStoreAccess.TryGetMaterial(MaterialNoS, out steel) && steel != null;
				double fyh = steelFound ? steel.MinYeildFy : 0d;
				double strainSu = steelFound ? steel.StrainAtMaximumStress : 0d;

				// Two tie legs per line are counted in each direction.
				double tiesNumberX = 2 * RecBarsNumber;
				double tiesNumberY = 2 * RecBarsNumber;

				// Average tie diameters and spacing
				double tieDiameterX = 0d;
				double tieDiameterY = 0d;
				double tieSpacing = 0d;
				// Line arrays are 1-based. X and Y tie diameters are both averaged from
				// RecLineBarTIEDR, so they end up equal. Each spacing is truncated to a whole
				// number before summing.
				for (int line = 1; line <= RecBarsNumber; line++)
				{
					tieDiameterX += RecLineBarTIEDR[line];
					tieDiameterY += RecLineBarTIEDR[line];
					tieSpacing += (int)RecLineBarTIESh[line];
				}
				tieDiameterX /= RecBarsNumber;
				tieDiameterY /= RecBarsNumber;
				tieSpacing /= RecBarsNumber;
				double tieSpacingM = tieSpacing / 1000d;

				// Average longitudinal bar diameter
				int barDiameter = 0;
				for (int bar = 0; bar < BarsNumber; bar++)
				{
					barDiameter += (int)BarDR[bar + 1];
				}
				barDiameter /= BarsNumber;

				double strainFactor = 5d;
				double heightM = Height / 1000d;
				double widthM = Width / 1000d;

				// The cover is the mean of shape 1's four side covers, converted from millimetres
				// to metres.
				double cover = 0d;
				for (int side = 1; side <= 4; side++)
				{
					cover += RecShapeEDCoverR[1, side] / 1000d;
				}
				cover /= 4d;

				// Diameters are in millimetres, so these areas are in mm². They are divided by 1e6
				// where they meet core dimensions in metres.
				double barArea = Math.Pow(barDiameter, 2d) * Math.PI / 4d;
				double tieAreaX = Math.Pow(tieDiameterX, 2d) * Math.PI / 4d;
				double tieAreaY = Math.Pow(tieDiameterY, 2d) * Math.PI / 4d;
				double coreWidth = widthM - cover * 2d - tieDiameterY / 1000d;
				double coreHeight = heightM - cover * 2d - tieDiameterX / 1000d;
				// Each ratio is tie leg area over tie spacing times the core dimension across it.
				// Their sum rhoS drives the ultimate strain below.
				double rhoX = tiesNumberX * (tieAreaX / 1e+06) / (tieSpacingM * coreHeight);
				double rhoY = tiesNumberY * (tieAreaY / 1e+06) / (tieSpacingM * coreWidth);
				double rhoS = rhoX + rhoY;
				double rhoCore = BarsNumber * barArea / (coreWidth * coreHeight * 1e+06);
				double clearTieSpacing = tieSpacingM - tieDiameterX / 1000d;
				// The clear bar spacing is taken as the core perimeter divided by the bar count,
				// and its square is summed over all bars. This sum, the clear tie spacing and
				// rhoCore combine into the confinement effectiveness factor ke.
				double clearBarSpacing = (coreWidth + coreHeight) * 2d / BarsNumber;
				double sumClearBarSpacing = Math.Pow(clearBarSpacing, 2d) * BarsNumber;
				double ke = (1d - sumClearBarSpacing / (6d * coreWidth * coreHeight)) * (1d - clearTieSpacing / (2d * coreWidth)) * (1d - clearTieSpacing / (2d * coreHeight)) / (1d - rhoCore);

				double lateralRatioX = ke * fyh * rhoX / fc0;
				double lateralRatioY = ke * fyh * rhoY / fc0;
				// The smaller of the two directional lateral ratios governs.
				double lateralRatio = lateralRatioX;
				if (lateralRatioY < lateralRatioX) lateralRatio = lateralRatioY;

				// With a lateral ratio of 0, fcc equals fc0. With 0.1, √1.794≈1.3394 gives
				// fcc≈1.565·fc0, and strainCC≈strainC0·(1+5·0.565)≈3.83·strainC0.
				double fcc = fc0 * (2.254 * Math.Pow(1d + 7.94 * lateralRatio, 0.5) - 2d * lateralRatio - 1.254);
				double strengthRatio = fcc / fc0;
				double strainCC = strainC0 * (1d + strainFactor * (strengthRatio - 1d));
				// Example: rhoS=0.02, fyh=420, strainSu=0.1, fcc=40 gives
				// 0.004+1.4·0.02·420·0.1/40≈0.0334.
				double strainCu = 0.004 + 1.4 * rhoS * fyh * strainSu / fcc;
				double secantModulus = fcc / strainCC;
				double r = elasticity / (elasticity - secantModulus);

				StructuralMaterial confined = MaterialStoreAccess.EnsureMaterial(MaterialNoC);
				var curves = confined.Curves;
				curves.StrainVc[0] = 0d;
				curves.StressVc[0] = 0d;
				// points+1 equal steps take index points+1 exactly to strainCu. A single formula
				// rises to fcc at strainCC and then falls.
				double strainStep = strainCu / (points + 1);
				for (int p = 1; p <= points + 1; p++)
				{
					curves.StrainVc[p] = p * strainStep;
					double strainRatio = curves.StrainVc[p] / strainCC;
					curves.StressVc[p] = fcc * strainRatio * r / (r - 1d + Math.Pow(strainRatio, r));
				}

				// A negative concrete final slope adds a point at fc0/5, then a zero-stress point
				// further along. Otherwise both tail indices repeat the last curve point, so reads
				// past points+1 keep its stress.
				if (finalSlopeC < 0d)
				{
					curves.StressVc[points + 2] = fc0 / 5d;
					curves.StrainVc[points + 2] = curves.StrainVc[points + 1] + curves.StressVc[points + 1] / (finalSlope * elasticity) / 2d;
					curves.StressVc[points + 3] = 0d;
					curves.StrainVc[points + 3] = curves.StrainVc[points + 2] + curves.StressVc[points + 2] / (finalSlope * elasticity);
				}
				else
				{
					curves.StressVc[points + 2] = curves.StressVc[points + 1];
					curves.StrainVc[points + 2] = curves.StrainVc[points + 1];
					curves.StressVc[points + 3] = curves.StressVc[points + 1];
					curves.StrainVc[points + 3] = curves.StrainVc[points + 1];
				}

				confined.StrainAtFCC = strainCC;
				confined.StrainUltimateCC = strainCu;
			}
		}

		/// <summary>
		/// Applies the same confinement model directly to its arguments and touches no stored
		/// material. secB, secH, secC and stirrupS enter in metres, while the bar and tie diameters
		/// stay in millimetres and are divided by 1000 beside them. Results go only to
		/// StrainVc/StressVc and the ToDraw fields.
		/// </summary>
		public static void ConfinedRectangularSectionToPlot(double fc0, double strainC0, double strainSu, double ETm, double FSlope, double fyh, double ASLd, double BarsNumber, double ASTXn, double ASTYn, double ASTXd, double ASTYd, double secB, double secH, double secC, double stirrupS)
		{
			int points = StressStrainPointsConcrete;
			double strainFactor = 5d;

			double barArea = Math.Pow(ASLd, 2d) * Math.PI / 4d;
			double tieAreaX = Math.Pow(ASTXd, 2d) * Math.PI / 4d;
			double tieAreaY = Math.Pow(ASTYd, 2d) * Math.PI / 4d;
			double coreWidth = secB - secC * 2d - ASTYd / 1000d;
			double coreHeight = secH - secC * 2d - ASTXd / 1000d;
			double rhoX = ASTXn * (tieAreaX / 1e+06) / (stirrupS * coreHeight);
			double rhoY = ASTYn * (tieAreaY / 1e+06) / (stirrupS * coreWidth);
			double rhoS = rhoX + rhoY;
			double rhoCore = BarsNumber * barArea / (coreWidth * coreHeight * 1e+06);
			double clearTieSpacing = stirrupS - ASTXd / 1000d;
			double clearBarSpacing = (coreWidth + coreHeight) * 2d / BarsNumber;
			double sumClearBarSpacing = Math.Pow(clearBarSpacing, 2d) * BarsNumber;
			double ke = (1d - sumClearBarSpacing / (6d * coreWidth * coreHeight)) * (1d - clearTieSpacing / (2d * coreWidth)) * (1d - clearTieSpacing / (2d * coreHeight)) / (1d - rhoCore);

			double lateralRatioX = ke * fyh * rhoX / fc0;
			double lateralRatioY = ke * fyh * rhoY / fc0;
			double lateralRatio = lateralRatioX;
			if (lateralRatioY < lateralRatioX) lateralRatio = lateralRatioY;

			double fcc = fc0 * (2.254 * Math.Pow(1d + 7.94 * lateralRatio, 0.5) - 2d * lateralRatio - 1.254);
			double strengthRatio = fcc / fc0;
			double strainCC = strainC0 * (1d + strainFactor * (strengthRatio - 1d));
			double strainCu = 0.004 + 1.4 * rhoS * fyh * strainSu / fcc;
			double secantModulus = fcc / strainCC;
			double r = ETm / (ETm - secantModulus);

			StrainVc[0] = 0d;
			StressVc[0] = 0d;
			double strainStep = strainCu / (points + 1);
			for (int p = 1; p <= points + 1; p++)
			{
				StrainVc[p] = p * strainStep;
				double strainRatio = StrainVc[p] / strainCC;
				StressVc[p] = fcc * strainRatio * r / (r - 1d + Math.Pow(strainRatio, r));
			}

			if (FSlope < 0d)
			{
				StressVc[points + 2] = fc0 / 5d;
				// The absolute value of FSlope is used here, so for a negative slope these tail
				// strains grow past strainCu, as in the stored version.
				StrainVc[points + 2] = StrainVc[points + 1] + StressVc[points + 1] / (Math.Abs(FSlope) * ETm) / 2d;
				StressVc[points + 3] = 0d;
				StrainVc[points + 3] = StrainVc[points + 2] + StressVc[points + 2] / (Math.Abs(FSlope) * ETm);
			}
			else
			{
				StressVc[points + 2] = StressVc[points + 1];
				StrainVc[points + 2] = StrainVc[points + 1];
				StressVc[points + 3] = StressVc[points + 1];
				StrainVc[points + 3] = StrainVc[points + 1];
				StressVc[points + 4] = StressVc[points + 1];
				StrainVc[points + 4] = StrainVc[points + 1];
			}

			// fccuToDraw is the stress at index points+1, where the strain equals strainCu.
			// EsecToDraw is the secant modulus fcc/strainCC used to derive r.
			strainCucToDraw = strainCu;
			fccToDraw = fcc;
			strainCCToDraw = strainCC;
			EsecToDraw = secantModulus;
			fccuToDraw = StressVc[points + 1];
		}
   }
}
