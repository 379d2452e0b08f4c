/*
 * Writes the whole in-memory structural and architectural model to one CSV file through a
 * CsvHelper CsvWriter, one section after another in a fixed order from grid lines to general
 * settings. The data comes from several places: static counters and arrays such as Loads, Section,
 * Strip and Myglobals; store accessors under MIBEZO.Core.Model that look an item up (TryGet*) or
 * return one (Ensure*); StructuralModelAnalysisBridge getters for stories, joints, frames and
 * shells; and the element arrays held on the main form. Most sections write a count row and then
 * read the same count again as a loop bound, so no count may change while the save runs. The
 * method runs straight through with no branching between sections. The main form has to exist and
 * hold the stair, Jaez and Aamood arrays by the time those sections are reached.
 */
using System;
using System.Globalization;
using System.Linq;
using System.IO;
using ETABSv1;
using CsvHelper;
using System.Windows.Forms;

using CsvHelper.Configuration;
using Microsoft.Web.WebView2.WinForms;


namespace MIBEZO
{
    partial class CSVClass
    {
        /// <summary>
        /// Writes the whole project to one sectioned CSV file at the given path, overwriting any
        /// existing file. Each section starts with a "=== NAME ===" marker row, usually followed by
        /// a count row, and later rows are read by position, so the order of sections and of fields
        /// inside each row is part of the file format.
        /// </summary>
        public static void SaveCSV(string strpath)
        {
            // The stair, beam (Jaez) and column (Aamood) element arrays are read through this form
            // instance, cast to MainForm. Those sections need it to be a MainForm; the sections
            // before them do not use it.
            System.Windows.Forms.Form f1 = MainForm.TryGetMainForm();
            #region =============== Save ===================
            // The invariant culture fixes "." as the decimal separator and uses no grouping, so a
            // file saved on a machine with another regional setting is written with the same
            // number format.
            using (var writer = new StreamWriter(strpath))
            using (var csv = new CsvWriter(writer, CultureInfo.InvariantCulture))
            {

                #region Grid lines
                // The three grid counts are written before the rows so that a reader knows how
                // many grid rows follow. Grid indices run from 1 to OnX + OnY + OnXY; for example
                // 4 X lines, 3 Y lines and 0 diagonal lines give 7 rows.
                csv.WriteField("=== GRID LINES ===");
                // Ending the record here leaves the marker alone on its row, and every section
                // boundary in the file has this shape. The StreamWriter has already truncated any
                // earlier file at this path. If a later line throws, the using blocks still
                // dispose both writers, and the file keeps only what was written before the
                // failure, possibly ending partway through a section.
                csv.NextRecord();
                // Count rows hold a text label in the first field and the value in the second. A
                // reader can find a value by matching the label and then taking the next field,
                // without relying on the row's position inside the section.
                csv.WriteField("OnX");
                csv.WriteField(GridLine.OnX);
                csv.NextRecord();
                csv.WriteField("OnY");
                csv.WriteField(GridLine.OnY);
                csv.NextRecord();
                csv.WriteField("OnXY");
                csv.WriteField(GridLine.OnXY);
                csv.NextRecord();

                // This header has seven names, but each data row starts with the index i, so rows
                // are one field longer than the header. Readers match fields by position, not by
                // header name.
                csv.WriteField("Name");
                // The header row is written once, before any grid row, even when the summed count
                // is zero. A reader skips exactly one header record after the three count rows,
                // whatever the counts are.
                csv.WriteField("X1");
                csv.WriteField("Y1");
                csv.WriteField("X2");
                csv.WriteField("Y2");
                csv.WriteField("Visible");
                csv.WriteField("Distance");
                csv.NextRecord();

                // The upper bound is evaluated again on every pass, so OnX, OnY and OnXY must not
                // change while the loop runs. When all three are zero the body never runs, and the
                // STORIES marker comes straight after the header row.
                for (int i = 1; i <= GridLine.OnX + GridLine.OnY + GridLine.OnXY; i++)
                {
                    // EnsureGridLine is called for every index up to the summed count, so each
                    // index gets a row even if no grid object was stored for it beforehand.
                    var gridLine = MIBEZO.Core.Model.GridStoreAccess.EnsureGridLine(i);

                    // The 1-based index comes first, so a reader can place each row without
                    // counting records. It is the same key that was passed to EnsureGridLine for
                    // this row.
                    csv.WriteField(i);
                    // CsvHelper quotes a field that contains the delimiter, a double quote or a
                    // line break. A grid name with a comma in it is therefore still read back as
                    // one field and does not shift the coordinates that follow.
                    csv.WriteField(gridLine.Name);
                    // The four coordinates come from the Real-suffixed properties, in the order
                    // X1, Y1, X2, Y2 that the header names them. Keep that order if the data loop
                    // changes, because readers match these fields by position.
                    csv.WriteField(gridLine.X1Real);
                    csv.WriteField(gridLine.Y1Real);
                    csv.WriteField(gridLine.X2Real);
                    csv.WriteField(gridLine.Y2Real);
                    // Visible and Distance close the row, so each grid data row has eight fields:
                    // the index, the name, four coordinates, Visible and Distance. The header
                    // above has seven.
                    csv.WriteField(gridLine.Visible);
                    csv.WriteField(gridLine.Distance);
                    csv.NextRecord();
                }

                #endregion

                #region Stories
                // Story data comes from StructuralModelAnalysisBridge rather than from a static
                // array. Every value in this section is fetched through the bridge by story index,
                // one call per field.
                csv.WriteField("=== STORIES ===");
                csv.NextRecord();
                csv.WriteField("StoryNumbers");
                // The story count is written first. The loads section below also uses it to set
                // the number of its Ecc and FS columns.
                csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers());
                csv.NextRecord();

                // Three names head four-field rows, because each story row starts with its index,
                // in the same way as the grid rows.
                csv.WriteField("StoryName");
                csv.WriteField("Height");
                csv.WriteField("Level");
                csv.NextRecord();

                // Stories are numbered from 1, so story index 0 is never written here.
                for (int i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers(); i++)
                {
                    // Name, height and level are each read with a separate bridge call for the
                    // same story index i, in the order of the header names.
                    csv.WriteField(i);
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryName(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryHeight(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(i));
                    csv.NextRecord();
                }
                #endregion

                #region Levels
                // Level data is read straight from the static Myglobals count and arrays, not
                // through a store accessor or the bridge.
                csv.WriteField("=== LEVELS ===");
                csv.NextRecord();
                csv.WriteField("LevelNumbers");
                // LevelNumbers tells a reader how many level rows follow the header row below. It
                // is also the upper bound of the loop that writes them.
                csv.WriteField(Myglobals.LevelNumbers);
                csv.NextRecord();

                // As with stories, the header names three columns while each data row carries four
                // fields, the first being the loop index.
                csv.WriteField("LevelID");
                csv.WriteField("Level");
                csv.WriteField("Visible");
                csv.NextRecord();

                // LevelID, LevelLevel and LevelVisible are read at indices 1..LevelNumbers, so
                // each array needs at least LevelNumbers + 1 elements.
                for (int i = 1; i <= Myglobals.LevelNumbers; i++)
                {
                    csv.WriteField(i);
                    // Both the loop index i and LevelID[i] are written, so the file keeps the
                    // stored ID even when it differs from the row's position.
                    csv.WriteField(Myglobals.LevelID[i]);
                    csv.WriteField(Myglobals.LevelLevel[i]);
                    csv.WriteField(Myglobals.LevelVisible[i]);
                    csv.NextRecord();
                }
                #endregion

                #region Loads
                // Loads.Number is a static count. The patterns themselves are reached through
                // LoadsStoreAccess.EnsureLoadPattern, with indices 1 to Loads.Number.
                csv.WriteField("=== LOADS ===");
                csv.NextRecord();
                csv.WriteField("LoadsNumber");
                // Loads.Number sets how many pattern rows follow the header row below.
                csv.WriteField(Loads.Number);
                csv.NextRecord();

                // The order of these names must match the order of the fields written for each
                // pattern in the loop below: ASCE fields, then UBC, then user coefficients, then
                // ECCCount, then Eurocode, then Applied.
                string[] fixLoads = { "Load", "Type", "SelfWeight", "AutoLateral", "NumberRow", "ReqCode", "DirNum", "Overwrite", "Ss", "S1", "TL", "Fa", "Fv", "SDS", "SD1", "Siteclass", "R", "O", "cd", "I", "TStory", "BStory", "TheselectedPeriod", "TheselectedCt", "TheselectedCt1", "TA", "TModeindex", "SiteCoeff", "Ca", "Cv", "SiteZ", "SiteNsource", "SourceType", "Na", "Nv", "SiteDist", "Ct", "C", "K", "ECCCount", "Country", "GroundAcc", "SpectrumType", "GroundType", "SoilFactor", "SpectrumTb", "SpectrumTc", "SpectrumTd", "Beta", "q", "Lambda", "Applied" };
                // Each name becomes one field of the same header record. The record is not ended
                // until after the FS names further down, so every name group below belongs to this
                // one row.
                foreach (var item in fixLoads)
                {
                    csv.WriteField(item);
                }

                // Dir takes six slots, indices 0 to 5, matching the j loop in the data rows.
                for (int i = 0; i <= 5; i++)
                    csv.WriteField($"Dir{i}");

                // The Ecc column count depends on the current story count and includes index 0.
                // For example 5 stories give Ecc0..Ecc5, which is 6 columns. A file saved with one
                // story count has a different row width from a file saved with another.
                for (int i = 0; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers(); i++)
                    csv.WriteField($"Ecc{i}");

                // Ten LoadName/ScaleFactor pairs are written whatever the pattern actually uses,
                // so every row has the same width.
                for (int i = 1; i <= 10; i++)
                {
                    // LoadName and ScaleFactor names alternate, matching the data loop, which
                    // writes LoadName[j] and then ScaleFactor[j] for each j. Ten pairs give 20
                    // columns.
                    csv.WriteField($"LoadName{i}");
                    csv.WriteField($"ScaleFactor{i}");
                }

                // Ten groups of four names follow, 40 columns in all. They describe the Asce
                // StoryNameECC, DiapNameECC, EccX and EccY arrays, read at indices 1 to 10.
                for (int i = 1; i <= 10; i++)
                {
                    csv.WriteField($"StoryNameECC{i}");
                    csv.WriteField($"DiapNameECC{i}");
                    csv.WriteField($"EccX{i}");
                    csv.WriteField($"EccY{i}");
                }

                // Six FS columns per story, from story 1 up; 5 stories give 30 columns.
                for (int i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers(); i++)
                {
                    // The six FS names are interleaved by story: Diaph, X, Y, Mz, Nx and Ny for
                    // story 1, then the same six for story 2, and so on. This matches the order of
                    // the data loop.
                    csv.WriteField($"FSDiaph{i}");
                    csv.WriteField($"FSX{i}");
                    csv.WriteField($"FSY{i}");
                    csv.WriteField($"FSMz{i}");
                    csv.WriteField($"FSNx{i}");
                    csv.WriteField($"FSNy{i}");
                }
                // This single call ends the whole long header record.
                csv.NextRecord();

                // EnsureLoadPattern(i) is called again for each field. Every call has to return
                // the same pattern object, or the fields of one row would come from different
                // patterns.
                for (int i = 1; i <= Loads.Number; i++)
                {
                    // A pattern row starts with its Name, not a number, so the first field lines
                    // up with the header entry Load.
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Name);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Type);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).SelfWeight);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).AutoLateral);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).NumberRow);
                    // The Asce block starts here and runs through TModeindex. That is 22 fields,
                    // at positions 6 to 27 of the row, after the five general fields.
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Asce.ReqCode);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Asce.DirNum);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Asce.Overwrite);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Asce.Ss);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Asce.S1);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Asce.TL);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Asce.Fa);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Asce.Fv);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Asce.SDS);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Asce.SD1);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Asce.Siteclass);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Asce.R);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Asce.O);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Asce.cd);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Asce.I);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Asce.TStory);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Asce.BStory);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Asce.TheselectedPeriod);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Asce.TheselectedCt);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Asce.TheselectedCt1);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Asce.TA);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Asce.TModeindex);

                    // Ten Ubc fields follow, at positions 28 to 37 of the row.
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Ubc.SiteCoeff);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Ubc.Ca);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Ubc.Cv);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Ubc.SiteZ);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Ubc.SiteNsource);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Ubc.SourceType);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Ubc.Na);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Ubc.Nv);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Ubc.SiteDist);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Ubc.Ct);

                    // The two user coefficients C and K take positions 38 and 39, just before
                    // ECCCount at position 40.
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).UserCoeff.C);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).UserCoeff.K);

                    // ECCCount belongs to the Asce sub-object but is written here, after the user
                    // coefficients. Its place follows the header list, not the grouping in the
                    // data model.
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Asce.ECCCount);
                    // Eleven Euro fields take positions 41 to 51 and end with Lambda. Applied, at
                    // position 52, closes the fixed part of the row.
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Euro.Country);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Euro.GroundAcc);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Euro.SpectrumType);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Euro.GroundType);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Euro.SoilFactor);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Euro.SpectrumTb);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Euro.SpectrumTc);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Euro.SpectrumTd);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Euro.Beta);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Euro.q);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Euro.Lambda);

                    // Applied comes from the UserLoads sub-object. The FS arrays written at the
                    // end of the row come from the same sub-object.
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).UserLoads.Applied);
                    // Asce.Dir must hold at least 6 elements (indices 0–5).
                    for (int j = 0; j <= 5; j++)
                        csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Asce.Dir[j]);

                    // Asce.Ecc is read from index 0 through the story count, so it needs
                    // StoryNumbers + 1 elements.
                    for (int j = 0; j <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers(); j++)
                        csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Asce.Ecc[j]);

                    // LoadName and ScaleFactor are read at indices 1..10, so each needs at least
                    // 11 elements.
                    for (int j = 1; j <= 10; j++)
                    {
                        // No count on the pattern limits this loop, so slots 1 to 10 are written
                        // whatever they contain. Slots that are not in use still take their place
                        // in the row, which keeps the row width fixed.
                        csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).LoadName[j]);
                        csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).ScaleFactor[j]);
                    }

                    for (int j = 1; j <= 10; j++)
                    {
                        // These four Asce arrays are read at indices 1 to 10 whatever ECCCount
                        // holds, so each needs at least 11 elements.
                        csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Asce.StoryNameECC[j]);
                        csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Asce.DiapNameECC[j]);
                        csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Asce.EccX[j]);
                        csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).Asce.EccY[j]);
                    }

                    // The FS arrays under UserLoads are read at indices 1..StoryNumbers, so they
                    // need StoryNumbers + 1 elements.
                    for (int j = 1; j <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryNumbers(); j++)
                    {
                        // Six values are written per story, in the order of the FS header names.
                        // With 2 stories the row ends FSDiaph[1] through FSNy[1], followed by
                        // FSDiaph[2] through FSNy[2], which is 12 fields.
                        csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).UserLoads.FSDiaph[j]);
                        csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).UserLoads.FSX[j]);
                        csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).UserLoads.FSY[j]);
                        csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).UserLoads.FSMz[j]);
                        csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).UserLoads.FSNx[j]);
                        csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadPattern(i).UserLoads.FSNy[j]);
                    }

                    // One record per pattern. Its width is 52 fixed fields + 6 Dir + (stories + 1)
                    // Ecc + 20 + 40 + 6 × stories; with 3 stories that is 52 + 6 + 4 + 20 + 40 +
                    // 18 = 140 fields.
                    csv.NextRecord();
                }
                #endregion

                #region Loads case
                // Load cases are reached through LoadsStoreAccess.EnsureLoadCase, with indices 1
                // to LoadsCase.Number.
                csv.WriteField("=== LOADS CASE ===");
                csv.NextRecord();
                csv.WriteField("LoadsCaseNumber");
                // LoadsCase.Number is the number of case rows a reader should expect after the
                // header row.
                csv.WriteField(LoadsCase.Number);
                csv.NextRecord();

                // This header list leads the load case columns. The data rows below must write
                // fields in the same order.
                string[] fixLoadCase = { "Load", "Type", "AnyLoadPattern", "CaseAType", "ModMax", "ModMin", "ModMethod", "IsAnyResponse", "IsAnyModal", "ModalCase", "EqCombination", "DofNo", "LoadsAppliedN", "EqCombinationD" };
                // Fourteen fixed names. Case rows, like pattern rows, have no leading index, so
                // these 14 names line up with the first 14 data fields.
                foreach (var item in fixLoadCase)
                {
                    csv.WriteField(item);
                }
                // The header declares ten DOF/Spectrum/Scale triples, but the data loop writes
                // only five, so data rows do not line up with the header after these columns.
                // Readers have to use the data-row layout.
                for (int i = 1; i <= 10; i++)
                {
                    // After the fixed names the header holds 30 DOF/Spectrum/Scale names and 30
                    // LoadType/LoadName/StaticCorrection names, 74 names in all. Each data row has
                    // 89 fields, so a header-driven reader cannot map the tail of a case row.
                    csv.WriteField($"DOF{i}");
                    csv.WriteField($"Spectrum{i}");
                    csv.WriteField($"Scale{i}");
                }

                // The header declares ten LoadType/LoadName/StaticCorrection triples, while the
                // data loop writes twenty.
                for (int i = 1; i <= 10; i++)
                {
                    csv.WriteField($"LoadType{i}");
                    csv.WriteField($"LoadName{i}");
                    csv.WriteField($"StaticCorrection{i}");
                }

                csv.NextRecord();

                // Each row calls EnsureLoadCase(i) once per field. Every call for the same i has
                // to return the same case object, or one row would mix values from different
                // cases.
                for (int i = 1; i <= LoadsCase.Number; i++)
                {
                    // Name, Type and the twelve properties after them are written as stored. The
                    // first 14 fields are the only part of a case row that matches its header by
                    // position.
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).Name);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).Type);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).AnyLoadPattern);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).CaseAType);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).ModMax);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).ModMin);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).ModMethod);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).IsAnyResponse);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).IsAnyModal);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).ModalCase);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).EqCombination);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).DofNo);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).LoadsAppliedN);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).EqCombinationD);

                    // DOF, Spectrum and Scale are indexed from zero here (j - 1), unlike the other
                    // arrays in this file, which are indexed from one.
                    for (int j = 1; j <= 5; j++)
                    {
                        // For j = 1 the row gets DOF[0], Spectrum[0] and Scale[0], and for j = 5
                        // it gets index 4. These three arrays therefore need at least five
                        // elements.
                        csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).DOF[j - 1]);
                        csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).Spectrum[j - 1]);
                        csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).Scale[j - 1]);
                    }

                    // LoadType, LoadName and StaticCorrection are read at indices 1..20, so each
                    // needs at least 21 elements.
                    for (int j = 1; j <= 20; j++)
                    {
                        // Each triple is LoadType[j], LoadName[j] and StaticCorrection[j]. All 20
                        // slots are written, and no count on the case limits them, so every case
                        // row has the same width.
                        csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).LoadType[j]);
                        csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).LoadName[j]);
                        csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).StaticCorrection[j]);
                    }

                    // Each case row has 14 fixed fields, then 15 DOF/Spectrum/Scale fields, then
                    // 60 load fields: 89 in all.
                    csv.NextRecord();
                }
                #endregion

                #region Loads combination
                // Combinations are read through EnsureLoadCombination. Like patterns and cases,
                // their rows start with the name rather than an index.
                csv.WriteField("=== LOADS COMBINATION ===");
                csv.NextRecord();
                csv.WriteField("LoadsCombinationNumber");
                csv.WriteField(LoadsCombination.Number);
                csv.NextRecord();

                // Three fixed names plus 40 pair names give a 43-name header. This matches the 43
                // fields of each combination row, so header and data line up here.
                csv.WriteField("Name");
                csv.WriteField("Type");
                csv.WriteField("NumberRow");
                // Twenty LoadName/ScaleFactor pairs for each combination, 1-based. This is twice
                // the ten pairs used by load patterns.
                for (int i = 1; i <= 20; i++)
                {
                    csv.WriteField($"LoadName{i}");
                    csv.WriteField($"ScaleFactor{i}");
                }
                csv.NextRecord();

                for (int i = 1; i <= LoadsCombination.Number; i++)
                {
                    // Name, Type and NumberRow form the fixed part. NumberRow is written as a
                    // value only and does not bound the pair loop below, which always writes 20
                    // pairs.
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCombination(i).Name);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCombination(i).Type);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCombination(i).NumberRow);
                    // LoadName and ScaleFactor on a combination must hold at least 21 elements.
                    for (int j = 1; j <= 20; j++)
                    {
                        csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCombination(i).LoadName[j]);
                        csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCombination(i).ScaleFactor[j]);
                    }

                    csv.NextRecord();
                }
                #endregion

                #region Reducable load factors

                // This section draws on two sources. The flags and the count come from the static
                // ReducableLoadFactors, while the table rows come from
                // LoadsStoreAccess.ReducibleLoadFactors.
                csv.WriteField("=== REDUCABLE LOAD FACTORS ===");
                csv.NextRecord();
                csv.WriteField("Reducable");
                // Reducable and AxialOnly are single label/value rows, written in this order
                // before the FactoredNumbers row.
                csv.WriteField(ReducableLoadFactors.Reducable);
                csv.NextRecord();

                csv.WriteField("AxialOnly");
                csv.WriteField(ReducableLoadFactors.AxialOnly);
                csv.NextRecord();

                csv.WriteField("FactoredNumbers");
                // FactoredNumbers is written before the factor table so a reader knows how many
                // rows to expect.
                csv.WriteField(ReducableLoadFactors.FactoredNumbers);
                csv.NextRecord();

                // Two names head two-field rows. The factor table rows carry no index, so a row's
                // position in the table gives its slot, starting at 0.
                csv.WriteField("StoryIn");
                csv.WriteField("Factor");
                csv.NextRecord();

                // The loop starts at index 0, so FactoredNumbers + 1 rows follow the header;
                // FactoredNumbers = 3 gives 4 rows. Readers must expect that extra row.
                for (int i = 0; i <= ReducableLoadFactors.FactoredNumbers; i++)
                {
                    // StoryIn[i] and Factor[i] are read at indices 0 to FactoredNumbers. Each
                    // array needs FactoredNumbers + 1 elements, and the count taken from
                    // ReducableLoadFactors must fit the arrays held by
                    // LoadsStoreAccess.ReducibleLoadFactors.
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.ReducibleLoadFactors.StoryIn[i]);
                    csv.WriteField(MIBEZO.Core.Model.LoadsStoreAccess.ReducibleLoadFactors.Factor[i]);
                    csv.NextRecord();
                }
                #endregion

                #region Joints
                // Joint values come through bridge getters keyed by joint index, one call per
                // property.
                csv.WriteField("=== JOINTS ===");
                csv.NextRecord();
                csv.WriteField("JointNumber");
                // The joint count is written once here. The joint rows and the joint connection
                // blocks below both loop over the same count.
                csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount());
                csv.NextRecord();

                // The data rows start with the joint index, which has no header name of its own,
                // so each data row is one field longer than this header.
                string[] fixJoints = { "X", "Y", "Z", "FixX", "FixY", "FixZ", "FixRX", "FixRY", "FixRZ", "Spring", "DiaphIndex", "NodeMassIndex" };
                // Twelve fixed names: the three coordinates, six fix flags, then the spring,
                // diaphragm and node mass values. They are in the same order as the data writes
                // below.
                foreach (var item in fixJoints)
                {
                    csv.WriteField(item);
                }

                // MassNode takes six slots, indices 0 to 5.
                for (int j = 0; j <= 5; j++)
                    csv.WriteField($"MassNode{j}");

                // Twelve columns for each of the 11 slots, indices 0 to 10: 132 columns. Together
                // with 12 fixed fields, 6 mass fields and the leading index, each joint row has
                // 151 fields.
                for (int k = 0; k <= 10; k++)
                {
                    // The names are grouped by slot k: all twelve for k = 0, then all twelve for k
                    // = 1, and so on. The data loop writes the twelve values for one slot before
                    // moving to the next, so the two orders match.
                    csv.WriteField($"PowerX{k}");
                    csv.WriteField($"PowerY{k}");
                    csv.WriteField($"PowerZ{k}");
                    csv.WriteField($"MomentXX{k}");
                    csv.WriteField($"MomentYY{k}");
                    csv.WriteField($"MomentZZ{k}");
                    csv.WriteField($"TranslationX{k}");
                    csv.WriteField($"TranslationY{k}");
                    csv.WriteField($"TranslationZ{k}");
                    csv.WriteField($"RotationX{k}");
                    csv.WriteField($"RotationY{k}");
                    csv.WriteField($"RotationZ{k}");
                }
                csv.NextRecord();

                // GetJointCount is read again on every pass. Adding or removing a joint during the
                // save would change the number of rows written after the count row.
                for (int i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(); i++)
                {
                    csv.WriteField(i);
                    // X, Y and Z are written as the bridge returns them; no conversion is applied
                    // here.
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(i));
                    // The six fix fields, FixX, FixY, FixZ, then FixRx, FixRy, FixRz, take
                    // positions 5 to 10 of the row, counting the index as position 1.
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixX(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixY(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixZ(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixRx(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixRy(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFixRz(i));
                    // The spring, diaphragm and node mass values close the fixed part, at
                    // positions 11 to 13.
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetSpringIndex(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDiaphragmIndex(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetNodeMassIndex(i));

                    // GetMassNode takes the joint and a slot from 0 to 5, filling positions 14 to
                    // 19.
                    for (int j = 0; j <= 5; j++)
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetMassNode(i, j));

                    // Slot 0 is written first. Positions 20 to 31 hold slot 0, 32 to 43 hold slot
                    // 1, and so on up to slot 10 at positions 140 to 151.
                    for (int j = 0; j <= 10; j++)
                    {
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetPowerX(i, j));
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetPowerY(i, j));
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetPowerZ(i, j));
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetMomentXx(i, j));
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetMomentYy(i, j));
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetMomentZz(i, j));
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetTranslationX(i, j));
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetTranslationY(i, j));
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetTranslationZ(i, j));
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetRotationX(i, j));
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetRotationY(i, j));
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetRotationZ(i, j));
                    }

                    csv.NextRecord();
                }

                // This section has no count row of its own; it holds exactly one block per joint,
                // 1..JointCount. Each block gives a beam count followed by that many "Beam" rows,
                // then a floor count followed by that many "Floor" rows.
                csv.WriteField("=== JOINT CONNECTIONS ===");
                csv.NextRecord();
                for (int i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(); i++)
                {
                    // Each block opens with a JointID row holding the joint index, so a reader can
                    // check which joint the counts below belong to before reading them.
                    csv.WriteField("JointID");
                    csv.WriteField(i);
                    csv.NextRecord();

                    csv.WriteField("BeamConnectionN");
                    // GetBeamConnectionCount(i) is called here for the count row and again at
                    // every test of the loop below.
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetBeamConnectionCount(i));
                    csv.NextRecord();
                    // The connection count is fetched again for the loop bound. It must not change
                    // between the count row and the loop, or the count written to the file would
                    // not match the rows that follow.
                    for (int j = 1; j <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetBeamConnectionCount(i); j++)
                    {
                        // Each Beam row holds the label and GetConnectedFrameIndex(i, j), for j
                        // starting at 1. The position j itself is not written, so the order of the
                        // rows carries it.
                        csv.WriteField("Beam");
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetConnectedFrameIndex(i, j));
                        csv.NextRecord();
                    }

                    // The floor part mirrors the beam part, using the shell connection count and
                    // GetConnectedShellIndex. A joint with 2 beams and 1 floor writes 1 + 1 + 2 +
                    // 1 + 1 = 6 records in its block.
                    csv.WriteField("FloorConnectionN");
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellConnectionCount(i));
                    csv.NextRecord();
                    // As with beams, the count is read again at each test and has to equal the
                    // value written in the FloorConnectionN row.
                    for (int j = 1; j <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellConnectionCount(i); j++)
                    {
                        csv.WriteField("Floor");
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetConnectedShellIndex(i, j));
                        csv.NextRecord();
                    }
                }

                #endregion

                #region ======================= Frames ===============================================================================================

                // Frames are read entirely through bridge getters keyed by frame index.
                csv.WriteField("=== FRAMES ===");
                csv.NextRecord();
                csv.WriteField("FrameNumber");
                csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount());
                csv.NextRecord();

                // As with joints, the data rows start with the frame index, which has no header
                // name.
                string[] fixFrames = { "FirstJoint", "SecondJoint", "Length", "Type", "Secondary", "DeltaX1", "DeltaY1", "DeltaZ1", "DeltaX2", "DeltaY2", "DeltaZ2", "Section", "RotateAngle", "ReleaseAxialI", "ReleaseShear2I", "ReleaseShear3I", "ReleaseTorsionI", "ReleaseMoment22I", "ReleaseMoment33I", "ReleaseAxialJ", "ReleaseShear2J", "ReleaseShear3J", "ReleaseTorsionJ", "ReleaseMoment22J", "ReleaseMoment33J", "ModifiersArea", "ModifiersShear2", "ModifiersShear3", "ModifiersTorsional", "ModifiersI2", "ModifiersI3", "ModifiersMass", "ModifiersWeight", "Spring", "LoadDNumber", "LoadPNumber", "EndOffsetAlongLength", "EndOffsetI", "EndOffsetJ", "Rigidzonefactor", "FrameSelfWeightOption", "AutoMesh", "MeshAtJoints", "MeshAtFrames", "MeshMinN", "MeshMinNValue", "MeshMaxL", "MeshMaxLValue", "FrameSlabMesh", "StationsType", "MaxStationSpacingV", "MinNumberStationsV", "GroupNUM", "InJaez", "InAamood", "Group" };
                // The header holds 56 names, so with the index at the front each frame row has 57
                // fields. The LoadD, LoadP and GroupIN sub-rows are not described by any header.
                foreach (var item in fixFrames)
                {
                    csv.WriteField(item);
                }
                csv.NextRecord();

                // A frame's sub-rows come between its row and the next frame row, so this section
                // cannot be read at a fixed stride. A row that starts with a text label is a
                // sub-row, and one that starts with a number is a frame row.
                for (int i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); i++)
                {
                    csv.WriteField(i);
                    // The two joint fields follow the index, at positions 2 and 3 of the row.
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLength(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondary(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaX1(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaY1(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaZ1(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaX2(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaY2(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaZ2(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSection(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRotateAngle(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseAxialI(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear2I(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear3I(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseTorsionI(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear2J(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear3J(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(i));
                    // Eight modifier fields follow, at positions 27 to 34, in the header order
                    // Area, Shear2, Shear3, Torsional, I2, I3, Mass, Weight.
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameModifiersArea(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameModifiersShear2(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameModifiersShear3(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameModifiersTorsional(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameModifiersI2(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameModifiersI3(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameModifiersMass(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameModifiersWeight(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSpring(i));
                    // The distributed and point load counts are kept in variables because they are
                    // written into the row and also set how many LoadD and LoadP rows follow it.
                    var LoadDNum = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDNumber(i);
                    var LoadPNum = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPNumber(i);
                    // The two load counts sit at positions 36 and 37 of the frame row, right after
                    // Spring at 35. A reader has to take them from the row before it can skip the
                    // sub-rows.
                    csv.WriteField(LoadDNum);
                    csv.WriteField(LoadPNum);
                    // The end offset, rigid zone and self-weight values follow the load counts.
                    // The mesh and station settings come next, in header order, up to
                    // MinNumberStationsV at position 53.
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameEndOffsetAlongLength(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameEndOffsetI(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameEndOffsetJ(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRigidzonefactor(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSelfWeightOption(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameAutoMesh(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameMeshAtJoints(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameMeshAtFrames(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameMeshMinN(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameMeshMinNValue(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameMeshMaxL(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameMeshMaxLValue(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSlabMesh(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameStationsType(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameMaxStationSpacingV(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameMinNumberStationsV(i));
                    // Num1 is both written in the row and used as the number of "GroupIN" rows
                    // after the frame's load rows.
                    var Num1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameGroupNUM(i);
                    // Num1 sits at position 54, ahead of InJaez, InAamood and Group, which end the
                    // row at position 57.
                    csv.WriteField(Num1);
                    // InJaez and InAamood are written as the bridge returns them. The JAEZ and
                    // AAMOOD sections near the end of the file are built from the main form's
                    // element arrays, not from these two fields.
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameInJaez(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameInAamood(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameGroup(i));
                    csv.NextRecord();

                    // After each frame row come its sub-rows in a fixed order: LoadDNum "LoadD"
                    // rows, then LoadPNum "LoadP" rows, then Num1 "GroupIN" rows. Each sub-row
                    // repeats the frame index i so it can be tied back to its frame.
                    for (int j = 1; j <= LoadDNum; j++)
                    {
                        // A LoadD row has 16 fields: the label, frame index i, load index j, four
                        // values, four distances, then Type, Uniform, Direction, Pattern and
                        // Style.
                        csv.WriteField("LoadD");
                        csv.WriteField(i);
                        csv.WriteField(j);
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDValue1(i, j));
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDValue2(i, j));
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDValue3(i, j));
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDValue4(i, j));
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDistance1(i, j));
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDistance2(i, j));
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDistance3(i, j));
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDistance4(i, j));
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDType(i, j));
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDUniform(i, j));
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDDirection(i, j));
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDPattern(i, j));
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadDStyle(i, j));

                        csv.NextRecord();
                    }

                    for (int j = 1; j <= LoadPNum; j++)
                    {
                        // A LoadP row has 9 fields: the label, i, j and six values, with one value
                        // and one distance instead of the four of each on LoadD rows.
                        csv.WriteField("LoadP");
                        csv.WriteField(i);
                        csv.WriteField(j);
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPValue(i, j));
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPDistance(i, j));
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPType(i, j));
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPDirection(i, j));
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPPattern(i, j));
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameLoadPStyle(i, j));

                        csv.NextRecord();
                    }

                    for (int j = 1; j <= Num1; j++)
                    {
                        // GroupIN rows carry only the label and the value. Unlike LoadD and LoadP
                        // rows, they do not repeat the frame index, so they are tied to their
                        // frame only by their position after its row.
                        csv.WriteField("GroupIN");
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameGroupIN(i, j));

                        csv.NextRecord();
                    }
                }
                #endregion ==================================================== Frames ===========================================================================================

                #region =================  CSV Shell =========================================================================================

                // Shell rows combine bridge getters with the shell object from ShellStoreAccess;
                // the shell object supplies only the load list.
                csv.WriteField("=== SHELLS ===");
                csv.NextRecord();
                csv.WriteField("ShellNumber");
                csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount());
                csv.NextRecord();

                // The header says LoadNumber, but the value written in that place is the count of
                // entries in the shell's Loads list, not a figure from the bridge.
                string[] fixFloors = { "PointNumbers", "Type", "Section", "RotateAngle", "DX", "DY", "DZ", "LoadNumber", "RibsD1", "RibsD2", "GroupNUM", "Group" };
                foreach (var item in fixFloors)
                {
                    csv.WriteField(item);
                }

                // There are always ten joint slots, even if PointNumbers is smaller. Slots past
                // PointNumbers hold whatever GetShellJointNo returns for them.
                for (int i = 1; i <= 10; i++)
                    csv.WriteField($"JointNo{i}");

                // Ten load slots of four names each follow the joint slots, 40 columns in all.
                for (int j = 1; j <= 10; j++)
                {
                    csv.WriteField($"LoadPattern{j}");
                    csv.WriteField($"LoadType{j}");
                    csv.WriteField($"LoadDirection{j}");
                    csv.WriteField($"LoadUniform{j}");
                }

                // Ten GroupIN names end the header. The header holds 72 names and each shell row
                // has 73 fields, counting the leading index.
                for (int k = 1; k <= 10; k++)
                    csv.WriteField($"GroupIN{k}");
                csv.NextRecord();

                // GetShellCount is read again on each pass. It also bounds the SHELL MESH section
                // later, so it must not change while the save runs.
                for (int i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount(); i++)
                {
                    csv.WriteField(i);
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSection(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellRotateAngle(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellDX(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellDY(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellDZ(i));

                    // The return value of TryGetShell is ignored. If no shell is found,
                    // shellObject stays null and the null-conditional checks below write a load
                    // count of 0 and zero-filled load slots.
                    MIBEZO.Core.Model.ShellStoreAccess.TryGetShell(i, out var shellObject);
                    // The ?. and ?? chain gives 0 both when no shell was found and when the
                    // shell's Loads list is null. In either case every load slot below falls back
                    // to zeros.
                    var loadCount = shellObject?.Loads?.Count ?? 0;
                    csv.WriteField(loadCount);

                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellRibsD1(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellRibsD2(i));
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellGroupNUM(i));
                    // The data row writes GroupNUM and Group before the joint numbers, which
                    // matches the header order, where they also come before JointNo.
                    csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellGroup(i));

                    for (int j = 1; j <= 10; j++)
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(i, j));

                    // Loads beyond the tenth entry in the list are not written, though the
                    // LoadNumber field still holds the full count. Empty slots are written as
                    // zeros so every row has the same width.
                    for (int j = 1; j <= 10; j++)
                    {
                        // Slot j maps to list position j - 1, because the list is zero-based and
                        // the slots are numbered from 1. For j = 3 the load is Loads[2]. A slot
                        // past the end of the list, or a null list, gives null, and the fields
                        // then fall back to zeros.
                        var shellLoad = shellObject?.Loads != null && j <= shellObject.Loads.Count ? shellObject.Loads[j - 1] : null;
                        csv.WriteField(shellLoad?.PatternIndex ?? 0);
                        csv.WriteField(shellLoad?.LoadType ?? 0);
                        csv.WriteField(shellLoad?.Direction ?? 0);
                        // The 0.0 literal makes the fallback a double to match Uniform. Using 0
                        // here would not compile against a double? type.
                        csv.WriteField(shellLoad?.Uniform ?? 0.0);
                    }

                    // Ten GroupIN slots end the row, read with GetShellGroupIN(i, j) whatever
                    // GetShellGroupNUM returned for the shell.
                    for (int j = 1; j <= 10; j++)
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellGroupIN(i, j));

                    csv.NextRecord();
                }
                #endregion ========================CSV Shell==================================================================================          

                #region ================= SCSRC_Sections_CSV =========================================================================================


                // Section.Number bounds both this table and the SECTION DESIGNER blocks that
                // follow it.
                csv.WriteField("=== SECTIONS ===");
                csv.NextRecord();
                csv.WriteField("SectionNumber");
                csv.WriteField(Section.Number);
                csv.NextRecord();

                // 67 names; each section row is 68 fields long, because the index comes first.
                string[] columns = { "DESCRIPTION", "LENGTH_UNITS", "MODEL", "LABEL", "EDI_STD", "DESIGNATION", "D", "B", "BF", "TF", "BFB", "TFB", "TW", "A", "I33", "Z33", "AS3", "I22", "Z22", "AS2", "J", "X", "Y", "S33POS", "S33NEG", "S22POS", "S22NEG", "R33", "R22", "HT", "OD", "TDES", "Material", "ModifiersArea", "ModifiersShear2", "ModifiersShear3", "ModifiersTorsional", "ModifiersI2", "ModifiersI3", "ModifiersMass", "ModifiersWeight", "DesignType", "RebarMaterial1", "RebarMaterial2", "CoverTop", "CoverBottom", "ReinTopI", "ReinTopJ", "ReinBottomI", "ReinBottomJ", "ReinforcementtobeChecked", "ReinforcementConfiguration", "TiesReinforcement", "ClearCover", "NumberofLongitudinalBars2", "NumberofLongitudinalBars3", "LongitudinalBarSize", "CornerBarSize", "ConfinementBarSize", "ConfinementBarSpacing", "NumberConfinementBars2", "NumberConfinementBars3", "IsLoaded", "TWB", "Rotated33", "Rotated22", "IncludeRigidZone" };
                foreach (var item in columns)
                {
                    // The interpolated string is the name itself; the loop writes each name
                    // unchanged.
                    csv.WriteField($"{item}");
                }
                csv.NextRecord();

                // A section index that has no stored object still produces a row: strings are
                // written as empty and numbers as 0. The row count therefore always equals
                // Section.Number.
                for (int i = 1; i <= Section.Number; i++)
                {
                    csv.WriteField(i);
                    // TryGetSection is called again for every column, each with its own out
                    // variable, because C# does not allow a pattern variable declared in one
                    // expression to be reused in the next statement.
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectDESCRIPTION) && secObjectDESCRIPTION != null ? secObjectDESCRIPTION.Description : string.Empty);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectLENGTH_UNITS) && secObjectLENGTH_UNITS != null ? secObjectLENGTH_UNITS.LengthUnits : string.Empty);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectMODEL) && secObjectMODEL != null ? secObjectMODEL.Model : string.Empty);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectLABEL) && secObjectLABEL != null ? secObjectLABEL.Label : string.Empty);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectEDI_STD) && secObjectEDI_STD != null ? secObjectEDI_STD.EdiStd : string.Empty);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectDESIGNATION) && secObjectDESIGNATION != null ? secObjectDESIGNATION.Designation : string.Empty);
                    // From D onward the fallback is the number 0 instead of an empty string. A
                    // missing section therefore gives six empty text fields followed by 61 zeros.
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectD) && secObjectD != null ? secObjectD.D : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectB) && secObjectB != null ? secObjectB.B : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectBF) && secObjectBF != null ? secObjectBF.BF : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectTF) && secObjectTF != null ? secObjectTF.TF : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectBFB) && secObjectBFB != null ? secObjectBFB.BFB : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectTFB) && secObjectTFB != null ? secObjectTFB.TFB : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectTW) && secObjectTW != null ? secObjectTW.TW : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectA) && secObjectA != null ? secObjectA.A : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectI33) && secObjectI33 != null ? secObjectI33.I33 : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectZ33) && secObjectZ33 != null ? secObjectZ33.Z33 : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectAS3) && secObjectAS3 != null ? secObjectAS3.AS3 : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectI22) && secObjectI22 != null ? secObjectI22.I22 : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectZ22) && secObjectZ22 != null ? secObjectZ22.Z22 : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectAS2) && secObjectAS2 != null ? secObjectAS2.AS2 : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectJ) && secObjectJ != null ? secObjectJ.J : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectX) && secObjectX != null ? secObjectX.X : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectY) && secObjectY != null ? secObjectY.Y : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectS33POS) && secObjectS33POS != null ? secObjectS33POS.S33POS : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectS33NEG) && secObjectS33NEG != null ? secObjectS33NEG.S33NEG : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectS22POS) && secObjectS22POS != null ? secObjectS22POS.S22POS : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectS22NEG) && secObjectS22NEG != null ? secObjectS22NEG.S22NEG : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectR33) && secObjectR33 != null ? secObjectR33.R33 : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectR22) && secObjectR22 != null ? secObjectR22.R22 : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectHT) && secObjectHT != null ? secObjectHT.HT : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectOD) && secObjectOD != null ? secObjectOD.OD : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectTDES) && secObjectTDES != null ? secObjectTDES.TDES : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectMaterial) && secObjectMaterial != null ? secObjectMaterial.Material : 0);
                    // Only the section object is checked for null. Modifiers is read without a
                    // check, so a section whose Modifiers is null would throw here.
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectModifiersArea) && secObjectModifiersArea != null ? secObjectModifiersArea.Modifiers.Area : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectModifiersShear2) && secObjectModifiersShear2 != null ? secObjectModifiersShear2.Modifiers.Shear2 : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectModifiersShear3) && secObjectModifiersShear3 != null ? secObjectModifiersShear3.Modifiers.Shear3 : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectModifiersTorsional) && secObjectModifiersTorsional != null ? secObjectModifiersTorsional.Modifiers.Torsional : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectModifiersI2) && secObjectModifiersI2 != null ? secObjectModifiersI2.Modifiers.I2 : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectModifiersI3) && secObjectModifiersI3 != null ? secObjectModifiersI3.Modifiers.I3 : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectModifiersMass) && secObjectModifiersMass != null ? secObjectModifiersMass.Modifiers.Mass : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectModifiersWeight) && secObjectModifiersWeight != null ? secObjectModifiersWeight.Modifiers.Weight : 0);
                    // DesignType and the reinforcement fields after it are written whatever the
                    // design type is. No field is left out on account of it, so the row width does
                    // not change.
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectDesignType) && secObjectDesignType != null ? secObjectDesignType.DesignType : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectRebarMaterial1) && secObjectRebarMaterial1 != null ? secObjectRebarMaterial1.RebarMaterial1 : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectRebarMaterial2) && secObjectRebarMaterial2 != null ? secObjectRebarMaterial2.RebarMaterial2 : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectCoverTop) && secObjectCoverTop != null ? secObjectCoverTop.CoverTop : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectCoverBottom) && secObjectCoverBottom != null ? secObjectCoverBottom.CoverBottom : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectReinTopI) && secObjectReinTopI != null ? secObjectReinTopI.ReinTopI : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectReinTopJ) && secObjectReinTopJ != null ? secObjectReinTopJ.ReinTopJ : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectReinBottomI) && secObjectReinBottomI != null ? secObjectReinBottomI.ReinBottomI : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectReinBottomJ) && secObjectReinBottomJ != null ? secObjectReinBottomJ.ReinBottomJ : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectReinforcementToBeChecked) && secObjectReinforcementToBeChecked != null ? secObjectReinforcementToBeChecked.ReinforcementToBeChecked : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectReinforcementConfiguration) && secObjectReinforcementConfiguration != null ? secObjectReinforcementConfiguration.ReinforcementConfiguration : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectTiesReinforcement) && secObjectTiesReinforcement != null ? secObjectTiesReinforcement.TiesReinforcement : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectClearCover) && secObjectClearCover != null ? secObjectClearCover.ClearCover : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectNumberOfLongitudinalBars2) && secObjectNumberOfLongitudinalBars2 != null ? secObjectNumberOfLongitudinalBars2.NumberOfLongitudinalBars2 : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectNumberOfLongitudinalBars3) && secObjectNumberOfLongitudinalBars3 != null ? secObjectNumberOfLongitudinalBars3.NumberOfLongitudinalBars3 : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectLongitudinalBarSize) && secObjectLongitudinalBarSize != null ? secObjectLongitudinalBarSize.LongitudinalBarSize : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectCornerBarSize) && secObjectCornerBarSize != null ? secObjectCornerBarSize.CornerBarSize : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectConfinementBarSize) && secObjectConfinementBarSize != null ? secObjectConfinementBarSize.ConfinementBarSize : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectConfinementBarSpacing) && secObjectConfinementBarSpacing != null ? secObjectConfinementBarSpacing.ConfinementBarSpacing : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectNumberConfinementBars2) && secObjectNumberConfinementBars2 != null ? secObjectNumberConfinementBars2.NumberConfinementBars2 : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectNumberConfinementBars3) && secObjectNumberConfinementBars3 != null ? secObjectNumberConfinementBars3.NumberConfinementBars3 : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectIsLoaded) && secObjectIsLoaded != null ? secObjectIsLoaded.IsLoaded : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectTWB) && secObjectTWB != null ? secObjectTWB.TWB : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectRotated33) && secObjectRotated33 != null ? secObjectRotated33.Rotated33 : 0);
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectRotated22) && secObjectRotated22 != null ? secObjectRotated22.Rotated22 : 0);
                    // IncludeRigidZone is the last field of the row, matching the last header
                    // name.
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectIncludeRigidZone) && secObjectIncludeRigidZone != null ? secObjectIncludeRigidZone.IncludeRigidZone : 0);
                    csv.NextRecord();
                }

                #region ================= SECTION DESIGNER =========================================================================================  

                // The designer section has no count row. A reader takes the number of blocks from
                // the SectionNumber value written earlier.
                csv.WriteField("=== SECTION DESIGNER ===");
                csv.NextRecord();
                // One designer block is written for each section index, 1..Section.Number, in the
                // same order as the section rows above.
                for (int i = 1; i <= Section.Number; i++)
                {
                    // SectionID opens each block and gives the index that the following rows
                    // belong to.
                    csv.WriteField("SectionID");
                    csv.WriteField(i);
                    csv.NextRecord();

                    csv.WriteField("IsSectionDesigner");
                    // The boolean is written as 1 or 0 rather than as True/False text.
                    csv.WriteField(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out var secObjectIsSectionDesigner) && secObjectIsSectionDesigner != null ? (secObjectIsSectionDesigner.IsSectionDesigner ? 1 : 0) : 0);
                    csv.NextRecord();

                    // Unlike the TryGetSection calls above, EnsureSection is used here, so
                    // Designer is read even for an index that had no stored section.
                    var designer = MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Designer;

                    // Nine sub-lists follow in a fixed order: RecShape, RecBar, Bar, LineBar,
                    // Clip, CircleBar, CircleShape, FlangedWall and TeeShape. Each is written as a
                    // count row followed by its item rows, and the count row is written even when
                    // the count is 0.
                    csv.WriteField("RecShapeNumber");
                    csv.WriteField(designer.RecShapeNumber);
                    csv.NextRecord();

                    // Each designer sub-list is written as a count row followed by that many item
                    // rows. A reader must take the count first so it knows where the next sub-list
                    // starts.
                    for (int j = 1; j <= designer.RecShapeNumber; j++)
                    {
                        // A RecShape row has 11 fields: the label, shape index j, and nine values
                        // read from arrays indexed by j.
                        csv.WriteField("RecShape");
                        csv.WriteField(j);
                        csv.WriteField(designer.RecShapesApplyedToRecBars[j]);
                        csv.WriteField(designer.RecShapesHasReinforcment[j]);
                        csv.WriteField(designer.RecShapesWidth[j]);
                        csv.WriteField(designer.RecShapesHeight[j]);
                        csv.WriteField(designer.RecShapesCenterX[j]);
                        csv.WriteField(designer.RecShapesCenterY[j]);
                        csv.WriteField(designer.RecShapesConcreteMaterial[j]);
                        csv.WriteField(designer.RecShapesSteelMaterial[j]);
                        csv.WriteField(designer.RecShapesSteelMaterial2[j]);
                        // The shape row is ended before its four edge rows, so one shape takes
                        // five records.
                        csv.NextRecord();

                        // Every rectangular shape has exactly four edge rows, k = 1..4, so the
                        // edge arrays are indexed [shape, 1..4].
                        for (int k = 1; k <= 4; k++)
                        {
                            // Edge rows carry the edge number k rather than the shape number, so a
                            // reader ties them to the most recent RecShape row.
                            csv.WriteField("RecShapeEdge");
                            csv.WriteField(k);
                            csv.WriteField(designer.RecShapesEDX1R[j, k]);
                            csv.WriteField(designer.RecShapesEDY1R[j, k]);
                            csv.WriteField(designer.RecShapesEDX2R[j, k]);
                            csv.WriteField(designer.RecShapesEDY2R[j, k]);
                            csv.WriteField(designer.RecShapesEDCoverR[j, k]);
                            csv.NextRecord();
                        }
                    }

                    csv.WriteField("RecBarsNumber");
                    csv.WriteField(designer.RecBarsNumber);
                    csv.NextRecord();

                    for (int j = 1; j <= designer.RecBarsNumber; j++)
                    {
                        // A RecBar row has 12 fields: the label, j, and ten values, including
                        // TIEDR and TIESh.
                        csv.WriteField("RecBar");
                        csv.WriteField(j);
                        csv.WriteField(designer.RecLineBarsInRecShape[j]);
                        csv.WriteField(designer.RecLineBarsInFlangedWallShape[j]);
                        csv.WriteField(designer.RecLineBarsInTeeShape[j]);
                        csv.WriteField(designer.RecLineBarsWidth[j]);
                        csv.WriteField(designer.RecLineBarsHeight[j]);
                        csv.WriteField(designer.RecLineBarsCenterX[j]);
                        csv.WriteField(designer.RecLineBarsCenterY[j]);
                        csv.WriteField(designer.RecLineBarsTIEDR[j]);
                        csv.WriteField(designer.RecLineBarsTIESh[j]);
                        csv.WriteField(designer.RecLineBarsMaterial[j]);
                        csv.NextRecord();

                        for (int k = 1; k <= 4; k++)
                        {
                            // RecBarEdge rows have 10 fields, eight of them values from [j, k]
                            // arrays. Two RecBars give 2 × (1 + 4) = 10 records.
                            csv.WriteField("RecBarEdge");
                            csv.WriteField(k);
                            csv.WriteField(designer.RecLineBarsEDX1R[j, k]);
                            csv.WriteField(designer.RecLineBarsEDY1R[j, k]);
                            csv.WriteField(designer.RecLineBarsEDX2R[j, k]);
                            csv.WriteField(designer.RecLineBarsEDY2R[j, k]);
                            csv.WriteField(designer.RecLineBarsEDBarsNumbers[j, k]);
                            csv.WriteField(designer.RecLineBarsEDDR[j, k]);
                            csv.WriteField(designer.RecLineBarsEDDistance[j, k]);
                            csv.WriteField(designer.RecLineBarsCORDR[j, k]);
                            csv.NextRecord();
                        }
                    }

                    // Bars have no sub-rows; each bar is one record of 12 fields.
                    csv.WriteField("BarsNumber");
                    csv.WriteField(designer.BarsNumber);
                    csv.NextRecord();

                    for (int j = 1; j <= designer.BarsNumber; j++)
                    {
                        csv.WriteField("Bar");
                        csv.WriteField(j);
                        csv.WriteField(designer.BarsXR[j]);
                        csv.WriteField(designer.BarsYR[j]);
                        csv.WriteField(designer.BarsDR[j]);
                        csv.WriteField(designer.BarsInLine[j]);
                        csv.WriteField(designer.BarsInED[j]);
                        csv.WriteField(designer.BarsInREC[j]);
                        csv.WriteField(designer.BarsInCircle[j]);
                        csv.WriteField(designer.BarsType[j]);
                        csv.WriteField(designer.BarsCorner[j]);
                        csv.WriteField(designer.BarsMaterial[j]);
                        csv.NextRecord();
                    }

                    // LineBar rows have 10 fields: the label, j and eight values. They have no
                    // sub-rows.
                    csv.WriteField("LineBarsNumber");
                    csv.WriteField(designer.LineBarsNumber);
                    csv.NextRecord();

                    for (int j = 1; j <= designer.LineBarsNumber; j++)
                    {
                        csv.WriteField("LineBar");
                        csv.WriteField(j);
                        csv.WriteField(designer.LineBarsX1R[j]);
                        csv.WriteField(designer.LineBarsY1R[j]);
                        csv.WriteField(designer.LineBarsX2R[j]);
                        csv.WriteField(designer.LineBarsY2R[j]);
                        csv.WriteField(designer.LineBarsDR[j]);
                        csv.WriteField(designer.LineBarsDistance[j]);
                        csv.WriteField(designer.LineBarsBarsNumbers[j]);
                        csv.WriteField(designer.LineBarsMaterial[j]);
                        csv.NextRecord();
                    }

                    // Clip rows also have 10 fields, the label, j and eight values, with no
                    // sub-rows.
                    csv.WriteField("ClipsNumber");
                    csv.WriteField(designer.ClipsNumber);
                    csv.NextRecord();

                    for (int j = 1; j <= designer.ClipsNumber; j++)
                    {
                        csv.WriteField("Clip");
                        csv.WriteField(j);
                        csv.WriteField(designer.ClipsX1R[j]);
                        csv.WriteField(designer.ClipsY1R[j]);
                        csv.WriteField(designer.ClipsX2R[j]);
                        csv.WriteField(designer.ClipsY2R[j]);
                        csv.WriteField(designer.ClipsDR[j]);
                        csv.WriteField(designer.ClipsDR1[j]);
                        csv.WriteField(designer.ClipsDR2[j]);
                        csv.WriteField(designer.ClipsType[j]);
                        csv.NextRecord();
                    }

                    csv.WriteField("CircleBarsNumber");
                    csv.WriteField(designer.CircleBarsNumber);
                    csv.NextRecord();

                    for (int j = 1; j <= designer.CircleBarsNumber; j++)
                    {
                        // Circle bars are reached through EnsureCircleBar(j) on the designer
                        // rather than through parallel arrays. Holding the result in a local means
                        // the row and its 32 points come from the same object.
                        var circleBar = designer.EnsureCircleBar(j);
                        csv.WriteField("CircleBar");
                        csv.WriteField(j);
                        csv.WriteField(circleBar.InCircleShape);
                        csv.WriteField(circleBar.Diameter);
                        csv.WriteField(circleBar.CenterX);
                        csv.WriteField(circleBar.CenterY);
                        csv.WriteField(circleBar.BarsNumbers);
                        csv.WriteField(circleBar.DR);
                        csv.WriteField(circleBar.TieDiameter);
                        csv.WriteField(circleBar.TieSpacing);
                        csv.WriteField(circleBar.Material);
                        // The bar row is ended before the point rows, so each circle bar takes 33
                        // records: one bar row and 32 point rows of four fields each.
                        csv.NextRecord();

                        // Circle bars and circle shapes always write 32 point rows. The point
                        // arrays must hold at least 33 elements, since they are indexed 1..32.
                        for (int k = 1; k <= 32; k++)
                        {
                            csv.WriteField("CircleBarPoint");
                            csv.WriteField(k);
                            csv.WriteField(circleBar.PointX[k]);
                            csv.WriteField(circleBar.PointY[k]);
                            csv.NextRecord();
                        }
                    }

                    csv.WriteField("CircleShapeNumber");
                    csv.WriteField(designer.CircleShapeNumber);
                    csv.NextRecord();

                    for (int j = 1; j <= designer.CircleShapeNumber; j++)
                    {
                        // Circle shapes are reached through EnsureCircleShape(j), held in a local
                        // so that the row and its points come from one object.
                        var circleShape = designer.EnsureCircleShape(j);
                        csv.WriteField("CircleShape");
                        csv.WriteField(j);
                        csv.WriteField(circleShape.AppliedToCircleBars);
                        csv.WriteField(circleShape.HasReinforcement);
                        csv.WriteField(circleShape.Diameter);
                        csv.WriteField(circleShape.CenterX);
                        csv.WriteField(circleShape.CenterY);
                        // Cover sits between the centre and the materials. A circle shape has a
                        // single cover value, unlike the per-edge covers of RecShape.
                        csv.WriteField(circleShape.Cover);
                        csv.WriteField(circleShape.ConcreteMaterial);
                        csv.WriteField(circleShape.SteelMaterial);
                        csv.WriteField(circleShape.SteelMaterial2);
                        csv.NextRecord();

                        for (int k = 1; k <= 32; k++)
                        {
                            // Each circle shape block is 33 records, the same as a circle bar
                            // block.
                            csv.WriteField("CircleShapePoint");
                            csv.WriteField(k);
                            csv.WriteField(circleShape.PointX[k]);
                            csv.WriteField(circleShape.PointY[k]);
                            csv.NextRecord();
                        }
                    }

                    csv.WriteField("FlangedWallShapeNumber");
                    csv.WriteField(designer.FlangedWallShapeNumber);
                    csv.NextRecord();

                    for (int j = 1; j <= designer.FlangedWallShapeNumber; j++)
                    {
                        // EnsureFlangedWall(j) returns the object used for both the row and its 12
                        // points.
                        var flangedWall = designer.EnsureFlangedWall(j);
                        // A FlangedWall row has 31 fields: the label, j and 29 values.
                        csv.WriteField("FlangedWall");
                        csv.WriteField(j);
                        csv.WriteField(flangedWall.HasReinforcement);
                        // AppliedToRecBars is read at indices 1..3 on flanged walls and 1..2 on
                        // tee shapes below.
                        csv.WriteField(flangedWall.AppliedToRecBars[1]);
                        csv.WriteField(flangedWall.AppliedToRecBars[2]);
                        csv.WriteField(flangedWall.AppliedToRecBars[3]);
                        csv.WriteField(flangedWall.CenterX);
                        csv.WriteField(flangedWall.CenterY);
                        csv.WriteField(flangedWall.Length);
                        csv.WriteField(flangedWall.StemWidth);
                        csv.WriteField(flangedWall.LeftFlangWidth);
                        csv.WriteField(flangedWall.LeftFlangLength);
                        csv.WriteField(flangedWall.RightFlangWidth);
                        csv.WriteField(flangedWall.RightFlangLength);
                        csv.WriteField(flangedWall.LeftFlangEccen);
                        csv.WriteField(flangedWall.RightFlangEccen);
                        // Twelve cover values follow: ED1 to ED4, then the L set, then the R set.
                        csv.WriteField(flangedWall.ED1CoverR);
                        csv.WriteField(flangedWall.ED2CoverR);
                        csv.WriteField(flangedWall.ED3CoverR);
                        csv.WriteField(flangedWall.ED4CoverR);
                        csv.WriteField(flangedWall.ED1LCoverR);
                        csv.WriteField(flangedWall.ED2LCoverR);
                        csv.WriteField(flangedWall.ED3LCoverR);
                        csv.WriteField(flangedWall.ED4LCoverR);
                        csv.WriteField(flangedWall.ED1RCoverR);
                        csv.WriteField(flangedWall.ED2RCoverR);
                        csv.WriteField(flangedWall.ED3RCoverR);
                        csv.WriteField(flangedWall.ED4RCoverR);
                        // Three material values end the row in the same order as on RecShape and
                        // CircleShape rows: concrete, steel, then the second steel.
                        csv.WriteField(flangedWall.ConcreteMaterial);
                        csv.WriteField(flangedWall.SteelMaterial);
                        csv.WriteField(flangedWall.SteelMaterial2);
                        csv.NextRecord();

                        // Flanged walls have a fixed 12 outline points and tee shapes a fixed 8,
                        // whatever their actual geometry.
                        for (int k = 1; k <= 12; k++)
                        {
                            // Each flanged wall takes 13 records: the shape row and 12 point rows.
                            // PointX and PointY need at least 13 elements.
                            csv.WriteField("FlangedWallPoint");
                            csv.WriteField(k);
                            csv.WriteField(flangedWall.PointX[k]);
                            csv.WriteField(flangedWall.PointY[k]);
                            csv.NextRecord();
                        }
                    }

                    csv.WriteField("TeeShapeNumber");
                    csv.WriteField(designer.TeeShapeNumber);
                    csv.NextRecord();

                    for (int j = 1; j <= designer.TeeShapeNumber; j++)
                    {
                        var teeShape = designer.EnsureTeeShape(j);
                        // A TeeShape row has 22 fields: the label, j and 20 values.
                        csv.WriteField("TeeShape");
                        csv.WriteField(j);
                        csv.WriteField(teeShape.HasReinforcement);
                        csv.WriteField(teeShape.AppliedToRecBars[1]);
                        csv.WriteField(teeShape.AppliedToRecBars[2]);
                        csv.WriteField(teeShape.CenterX);
                        csv.WriteField(teeShape.CenterY);
                        csv.WriteField(teeShape.Height);
                        csv.WriteField(teeShape.FlangWidth);
                        csv.WriteField(teeShape.FlangThickness);
                        csv.WriteField(teeShape.WebThickness);
                        // Eight cover values follow: ED1 to ED4, then the c set, ED1c to ED4c.
                        csv.WriteField(teeShape.ED1CoverR);
                        csv.WriteField(teeShape.ED2CoverR);
                        csv.WriteField(teeShape.ED3CoverR);
                        csv.WriteField(teeShape.ED4CoverR);
                        csv.WriteField(teeShape.ED1cCoverR);
                        csv.WriteField(teeShape.ED2cCoverR);
                        csv.WriteField(teeShape.ED3cCoverR);
                        csv.WriteField(teeShape.ED4cCoverR);
                        csv.WriteField(teeShape.ConcreteMaterial);
                        csv.WriteField(teeShape.SteelMaterial);
                        csv.WriteField(teeShape.SteelMaterial2);
                        csv.NextRecord();

                        // Each tee shape takes 9 records, the shape row and 8 point rows, so
                        // PointX and PointY need at least 9 elements.
                        for (int k = 1; k <= 8; k++)
                        {
                            csv.WriteField("TeeShapePoint");
                            csv.WriteField(k);
                            csv.WriteField(teeShape.PointX[k]);
                            csv.WriteField(teeShape.PointY[k]);
                            csv.NextRecord();
                        }
                    }
                }
                #endregion ================= SECTION DESIGNER =========================================================================================  

                #endregion  ================= SCSRC_Sections_CSV =========================================================================================  

                #region ================= Materials_CSV ===============================================================================================

                // Materials are looked up with MaterialStoreAccess.TryGetMaterial once per column,
                // in the same way as sections.
                csv.WriteField("=== MATERIALS ===");
                csv.NextRecord();
                csv.WriteField("MaterialNumber");
                csv.WriteField(Material.Number);
                csv.NextRecord();

                // 28 names; with the index first, each material row has 29 fields.
                string[] columnsM = { "Name", "MType", "Summetry", "WperV", "MperV", "Elastisity", "Poisson", "Thermal", "ShearM", "fc", "LweightCon", "MinYeildFy", "MinTensileFu", "EffYeildFye", "EffTensileFue", "StrainAtHardining", "StrainAtMaximumStress", "StrainAtRapture", "FinalSlope", "StrainAtFC", "StrainUltimateC", "FinalSlopeC", "StressStrainOption", "ColorR", "ColorG", "ColorB", "Transparency", "Texture" };
                foreach (var item in columnsM)
                {
                    csv.WriteField($"{item}");
                }
                csv.NextRecord();
                // As with sections, a material index with no stored object still gets a row, with
                // an empty name and zeros.
                for (int i = 1; i <= Material.Number; i++)
                {
                    csv.WriteField(i);
                    csv.WriteField(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out var matobjectName) && matobjectName != null ? matobjectName.Name : string.Empty);
                    // After Name every fallback is 0, so a missing material gives its index, an
                    // empty name and 27 zeros.
                    csv.WriteField(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out var matobjectMType) && matobjectMType != null ? matobjectMType.MType : 0);
                    csv.WriteField(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out var matobjectSummetry) && matobjectSummetry != null ? matobjectSummetry.Summetry : 0);
                    csv.WriteField(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out var matobjectWperV) && matobjectWperV != null ? matobjectWperV.WperV : 0);
                    // Several headers differ from the property names written under them: MperV
                    // holds MassPerVolume, MinTensileFu holds UltimateStress, and the Fye/Fue
                    // columns hold the effective stresses. Keep the header order matched to the
                    // property order.
                    csv.WriteField(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out var matobjectMperV) && matobjectMperV != null ? matobjectMperV.MassPerVolume : 0);
                    csv.WriteField(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out var matobjectElastisity) && matobjectElastisity != null ? matobjectElastisity.Elastisity : 0);
                    csv.WriteField(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out var matobjectPoisson) && matobjectPoisson != null ? matobjectPoisson.PoissonRatio : 0);
                    csv.WriteField(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out var matobjectThermal) && matobjectThermal != null ? matobjectThermal.ThermalExpansion : 0);
                    csv.WriteField(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out var matobjectShearModulus) && matobjectShearModulus != null ? matobjectShearModulus.ShearModulus : 0);
                    csv.WriteField(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out var matobjectFc) && matobjectFc != null ? matobjectFc.fc : 0);
                    csv.WriteField(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out var matobjectLweightCon) && matobjectLweightCon != null ? matobjectLweightCon.LweightCon : 0);
                    csv.WriteField(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out var matobjectMinYeildFy) && matobjectMinYeildFy != null ? matobjectMinYeildFy.MinYeildFy : 0);
                    csv.WriteField(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out var matobjectMinTensileFu) && matobjectMinTensileFu != null ? matobjectMinTensileFu.UltimateStress : 0);
                    csv.WriteField(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out var matobjectEffYeildFye) && matobjectEffYeildFye != null ? matobjectEffYeildFye.EffectiveYieldStress : 0);
                    csv.WriteField(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out var matobjectEffTensileFue) && matobjectEffTensileFue != null ? matobjectEffTensileFue.EffectiveUltimateStress : 0);
                    csv.WriteField(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out var matobjectStrainAtHardining) && matobjectStrainAtHardining != null ? matobjectStrainAtHardining.StrainAtHardining : 0);
                    csv.WriteField(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out var matobjectStrainAtMaximumStress) && matobjectStrainAtMaximumStress != null ? matobjectStrainAtMaximumStress.StrainAtMaximumStress : 0);
                    csv.WriteField(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out var matobjectStrainAtRapture) && matobjectStrainAtRapture != null ? matobjectStrainAtRapture.StrainAtRapture : 0);
                    csv.WriteField(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out var matobjectFinalSlope) && matobjectFinalSlope != null ? matobjectFinalSlope.FinalSlope : 0);
                    csv.WriteField(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out var matobjectStrainAtFC) && matobjectStrainAtFC != null ? matobjectStrainAtFC.StrainAtFC : 0);
                    csv.WriteField(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out var matobjectStrainUltimateC) && matobjectStrainUltimateC != null ? matobjectStrainUltimateC.StrainUltimateC : 0);
                    csv.WriteField(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out var matobjectFinalSlopeC) && matobjectFinalSlopeC != null ? matobjectFinalSlopeC.FinalSlopeC : 0);
                    csv.WriteField(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out var matobjectStressStrainOption) && matobjectStressStrainOption != null ? matobjectStressStrainOption.StressStrainOption : 0);
                    // The three colour values and Transparency follow StressStrainOption, and
                    // Texture is the last field, matching the header's tail.
                    csv.WriteField(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out var matobjectColorR) && matobjectColorR != null ? matobjectColorR.ColorR : 0);
                    csv.WriteField(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out var matobjectColorG) && matobjectColorG != null ? matobjectColorG.ColorG : 0);
                    csv.WriteField(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out var matobjectColorB) && matobjectColorB != null ? matobjectColorB.ColorB : 0);
                    csv.WriteField(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out var matobjectTransparency) && matobjectTransparency != null ? matobjectTransparency.Transparency : 0);
                    csv.WriteField(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out var matobjectTexture) && matobjectTexture != null ? matobjectTexture.Texture : 0);
                    csv.NextRecord();
                }
                #endregion ======================================= Materials_CSV ===========================================================================================

                #region =================  Slabs_CSV =========================================================================================

                csv.WriteField("=== SLABS ===");
                csv.NextRecord();
                csv.WriteField("SlabNumber");
                csv.WriteField(Slab.Number);
                csv.NextRecord();

                // 24 names; each slab row has 25 fields, with its index first.
                string[] columnSlab = { "Name", "Material", "MType", "OneWay", "ProType", "Thickness", "OverallDepth", "SlabThickness", "StemWidthatTop", "StemWidthatBottom", "RibSpacing", "RibDirection", "RibSpacing1", "RibSpacing2", "ModifiersF11", "ModifiersF22", "ModifiersF12", "ModifiersM11", "ModifiersM22", "ModifiersM12", "ModifiersV13", "ModifiersV23", "ModifiersMass", "ModifiersWeight" };

                foreach (var item in columnSlab)
                {
                    csv.WriteField($"{item}");
                }
                csv.NextRecord();

                // Indices with no stored slab are skipped entirely, so the number of rows can be
                // smaller than SlabNumber. Each row carries its own index so that gaps can be
                // found when reading.
                for (int i = 1; i <= Slab.Number; i++)
                {
                    // Only the slab is checked for null; slab.Modifiers is read without a check
                    // further down.
                    if (!MIBEZO.Core.Model.SlabStoreAccess.TryGetSlab(i, out var slab) || slab == null)
                        continue;

                    csv.WriteField(i);
                    csv.WriteField(slab.Name);
                    // The header says Material, but the value written is slab.MaterialIndex.
                    csv.WriteField(slab.MaterialIndex);
                    csv.WriteField(slab.MType);
                    csv.WriteField(slab.OneWay);
                    csv.WriteField(slab.ProType);
                    csv.WriteField(slab.Thickness);
                    csv.WriteField(slab.OverallDepth);
                    csv.WriteField(slab.SlabThickness);
                    csv.WriteField(slab.StemWidthatTop);
                    csv.WriteField(slab.StemWidthatBottom);
                    csv.WriteField(slab.RibSpacing);
                    csv.WriteField(slab.RibDirection);
                    csv.WriteField(slab.RibSpacing1);
                    csv.WriteField(slab.RibSpacing2);
                    // Ten modifier fields, F11 through Weight, end the row in header order.
                    csv.WriteField(slab.Modifiers.F11);
                    csv.WriteField(slab.Modifiers.F22);
                    csv.WriteField(slab.Modifiers.F12);
                    csv.WriteField(slab.Modifiers.M11);
                    csv.WriteField(slab.Modifiers.M22);
                    csv.WriteField(slab.Modifiers.M12);
                    csv.WriteField(slab.Modifiers.V13);
                    csv.WriteField(slab.Modifiers.V23);
                    csv.WriteField(slab.Modifiers.Mass);
                    csv.WriteField(slab.Modifiers.Weight);
                    csv.NextRecord();
                }
                #endregion ================= Slabs_CSV =========================================================================================

                #region =================  Walls_CSV =========================================================================================

                csv.WriteField("=== WALLS ===");
                csv.NextRecord();
                csv.WriteField("WallNumber");
                csv.WriteField(Wall.Number);
                csv.NextRecord();

                // 15 names; wall rows have 16 fields, with the index first.
                string[] columnWalls = { "Name", "Material", "MType", "ProType", "Thickness", "ModifiersF11", "ModifiersF22", "ModifiersF12", "ModifiersM11", "ModifiersM22", "ModifiersM12", "ModifiersV13", "ModifiersV23", "ModifiersMass", "ModifiersWeight" };

                foreach (var item in columnWalls)
                {
                    csv.WriteField($"{item}");
                }
                csv.NextRecord();

                // Walls follow the same skip rule as slabs: missing indices leave no row, and each
                // row keeps its original index.
                for (int i = 1; i <= Wall.Number; i++)
                {
                    if (!MIBEZO.Core.Model.WallStoreAccess.TryGetWall(i, out var wall) || wall == null)
                        continue;

                    csv.WriteField(i);
                    csv.WriteField(wall.Name);
                    // As with slabs, MaterialIndex is written under the header name Material.
                    csv.WriteField(wall.MaterialIndex);
                    csv.WriteField(wall.MType);
                    csv.WriteField(wall.ProType);
                    csv.WriteField(wall.Thickness);
                    csv.WriteField(wall.Modifiers.F11);
                    csv.WriteField(wall.Modifiers.F22);
                    csv.WriteField(wall.Modifiers.F12);
                    csv.WriteField(wall.Modifiers.M11);
                    csv.WriteField(wall.Modifiers.M22);
                    csv.WriteField(wall.Modifiers.M12);
                    csv.WriteField(wall.Modifiers.V13);
                    csv.WriteField(wall.Modifiers.V23);
                    csv.WriteField(wall.Modifiers.Mass);
                    csv.WriteField(wall.Modifiers.Weight);
                    csv.NextRecord();
                }
                #endregion ================= Walls_CSV =========================================================================================

                #region ================= ArchitecturalWalls_CSV =================

                // Architectural walls are written as labelled blocks with one value per row, not
                // as a table. A reader has to follow the label order used below.
                csv.WriteField("=== ARCHITECTURAL WALLS ===");
                csv.NextRecord();
                csv.WriteField("ArchWallNumber");
                csv.WriteField(ArchWallS.Number);
                csv.NextRecord();

                // A missing architectural wall is skipped without writing its "ArchWallID" row, so
                // the blocks present in the file can be fewer than ArchWallNumber.
                for (int i = 1; i <= ArchWallS.Number; i++)
                {
                    if (!MIBEZO.Core.Model.ArchWallStoreAccess.TryGetArchWall(i, out var archWallSection) || archWallSection == null)
                        continue;

                    csv.WriteField("ArchWallID");
                    csv.WriteField(i);
                    csv.NextRecord();

                    csv.WriteField("Name");
                    csv.WriteField(archWallSection.Name);
                    csv.NextRecord();

                    csv.WriteField("Weight");
                    csv.WriteField(archWallSection.Weight);
                    csv.NextRecord();

                    csv.WriteField("Height");
                    csv.WriteField(archWallSection.Height);
                    csv.NextRecord();

                    // AllThickness and TotalThickness are separate values, and both are written,
                    // in this order.
                    csv.WriteField("AllThickness");
                    csv.WriteField(archWallSection.AllThickness);
                    csv.NextRecord();

                    csv.WriteField("TotalThickness");
                    csv.WriteField(archWallSection.TotalThickness);
                    csv.NextRecord();

                    // LayersNumber is written here and then used as the bound of the layer loop. A
                    // wall with 3 layers writes 7 fixed rows plus 6 layer rows, 13 records in all.
                    csv.WriteField("LayersNumber");
                    csv.WriteField(archWallSection.LayersNumber);
                    csv.NextRecord();

                    // Each layer writes a "Layer"/index row followed by one unlabelled row of
                    // function, material, thickness and structural values.
                    for (int j = 1; j <= archWallSection.LayersNumber; j++)
                    {
                        csv.WriteField("Layer");
                        csv.WriteField(j);
                        csv.NextRecord();

                        // Each getter receives the wall object, the 1-based layer index j and
                        // false. The four values fill one row in the order function, material,
                        // thickness, structural.
                        csv.WriteField(MIBEZO.Core.Model.ArchWallStoreAccess.GetLayerFunction(archWallSection, j, false));
                        csv.WriteField(MIBEZO.Core.Model.ArchWallStoreAccess.GetLayerMaterial(archWallSection, j, false));
                        csv.WriteField(MIBEZO.Core.Model.ArchWallStoreAccess.GetLayerThickness(archWallSection, j, false));
                        csv.WriteField(MIBEZO.Core.Model.ArchWallStoreAccess.GetLayerStructural(archWallSection, j, false));

                        csv.NextRecord();
                    }
                }
                #endregion ================= ArchitecturalWalls_CSV =================

                #region ================= ArchitecturalOpenings_CSV (Doors / Windows / DoorTypes / WindowTypes) =================

                // --- Door types ---
                csv.WriteField("=== ARCH DOOR TYPES ===");
                csv.NextRecord();
                csv.WriteField("DoorTypeNumber");
                // Door type rows follow the count row directly. The four opening sections here
                // write no column header row, so a reader must know the field order from the code.
                csv.WriteField(ArchDoorS.Number);
                csv.NextRecord();

                // Unlike the sections above, these opening sections call Ensure*, so every index
                // from 1 to the count gets a row.
                for (int i = 1; i <= ArchDoorS.Number; i++)
                {
                    // EnsureDoorType(i) is held in dt, so all seven fields come from one object:
                    // the index, Name, Width, Height, Thickness, Depth and SwingDegrees.
                    var dt = MIBEZO.Core.Model.ArchOpeningStoreAccess.EnsureDoorType(i);
                    csv.WriteField(i);
                    csv.WriteField(dt.Name);
                    csv.WriteField(dt.Width);
                    csv.WriteField(dt.Height);
                    csv.WriteField(dt.Thickness);
                    csv.WriteField(dt.Depth);
                    csv.WriteField(dt.SwingDegrees);
                    csv.NextRecord();
                }

                // --- Window types ---
                csv.WriteField("=== ARCH WINDOW TYPES ===");
                csv.NextRecord();
                csv.WriteField("WindowTypeNumber");
                csv.WriteField(ArchWindowS.Number);
                csv.NextRecord();

                for (int i = 1; i <= ArchWindowS.Number; i++)
                {
                    // A window type row has 18 fields: the index, 14 scalar values, then the two
                    // muntin lists and the muntin segments as three text fields.
                    var wt = MIBEZO.Core.Model.ArchOpeningStoreAccess.EnsureWindowType(i);
                    csv.WriteField(i);
                    csv.WriteField(wt.Name);
                    csv.WriteField(wt.Width);
                    csv.WriteField(wt.Height);
                    csv.WriteField(wt.Thickness);
                    csv.WriteField(wt.Depth);
                    csv.WriteField(wt.SillHeight);
                    csv.WriteField(wt.Shape);
                    csv.WriteField(wt.Diameter);
                    csv.WriteField(wt.ArchRise);
                    csv.WriteField(wt.ArchRadius);
                    csv.WriteField(wt.MuntinCols);
                    csv.WriteField(wt.MuntinRows);
                    csv.WriteField(wt.DivideArch);
                    csv.WriteField(wt.MuntinThickness);
                    // The muntin lists are joined with ";" into a single field. An empty or null
                    // list gives an empty field.
                    csv.WriteField(wt.MuntinV == null || wt.MuntinV.Count == 0 ? "" : string.Join(";", wt.MuntinV));
                    csv.WriteField(wt.MuntinH == null || wt.MuntinH.Count == 0 ? "" : string.Join(";", wt.MuntinH));
                    // FormatMuntinSegs is not defined in this method; this field is whatever
                    // string it returns.
                    csv.WriteField(FormatMuntinSegs(wt.MuntinSegs));
                    csv.NextRecord();
                }

                // --- Door instances ---
                csv.WriteField("=== ARCH DOOR INSTANCES ===");
                csv.NextRecord();
                csv.WriteField("DoorNumber");
                csv.WriteField(ShellArchDoor.Number);
                csv.NextRecord();

                for (int i = 1; i <= ShellArchDoor.Number; i++)
                {
                    // Door instance rows have 8 fields: the index, DoorTypeIndex, ShellArchIndex,
                    // OffsetAlong, SillHeight, SwingSide, SwingOut and Visible.
                    var sd = MIBEZO.Core.Model.ArchOpeningStoreAccess.EnsureDoor(i);
                    csv.WriteField(i);
                    csv.WriteField(sd.DoorTypeIndex);
                    csv.WriteField(sd.ShellArchIndex);
                    csv.WriteField(sd.OffsetAlong);
                    csv.WriteField(sd.SillHeight);
                    csv.WriteField(sd.SwingSide);
                    csv.WriteField(sd.SwingOut);
                    csv.WriteField(sd.Visible);
                    csv.NextRecord();
                }

                // --- Window instances ---
                csv.WriteField("=== ARCH WINDOW INSTANCES ===");
                csv.NextRecord();
                csv.WriteField("WindowNumber");
                csv.WriteField(ShellArchWindow.Number);
                csv.NextRecord();

                for (int i = 1; i <= ShellArchWindow.Number; i++)
                {
                    // Window instance rows have 6 fields. There is no SwingSide or SwingOut, so a
                    // window row is two fields shorter than a door row.
                    var sw = MIBEZO.Core.Model.ArchOpeningStoreAccess.EnsureWindow(i);
                    csv.WriteField(i);
                    csv.WriteField(sw.WindowTypeIndex);
                    csv.WriteField(sw.ShellArchIndex);
                    csv.WriteField(sw.OffsetAlong);
                    csv.WriteField(sw.SillHeight);
                    csv.WriteField(sw.Visible);
                    csv.NextRecord();
                }

                #endregion ================= ArchitecturalOpenings_CSV =================

                #region =================  Footings_CSV =========================================================================================

                csv.WriteField("=== FOOTINGS ===");
                csv.NextRecord();
                csv.WriteField("FootingNumber");
                csv.WriteField(Footing.Number);
                csv.NextRecord();

                // 21 names; footing rows have 22 fields, with the index first.
                string[] columnFootings = { "Name", "Material", "Material2", "MType", "ProType", "Thickness", "Soil", "BaseLevel", "BaseLevelType", "Length", "Width", "ModifiersF11", "ModifiersF22", "ModifiersF12", "ModifiersM11", "ModifiersM22", "ModifiersM12", "ModifiersV13", "ModifiersV23", "ModifiersMass", "ModifiersWeight" };

                foreach (var item in columnFootings)
                {
                    csv.WriteField($"{item}");
                }
                csv.NextRecord();

                // Footings follow the same skip rule as slabs and walls.
                for (int i = 1; i <= Footing.Number; i++)
                {
                    if (!MIBEZO.Core.Model.FootingStoreAccess.TryGetFooting(i, out var footing) || footing == null)
                        continue;

                    csv.WriteField(i);
                    csv.WriteField(footing.Name);
                    // Three index values, MaterialIndex, Material2Index and SoilIndex, are written
                    // under the header names Material, Material2 and Soil.
                    csv.WriteField(footing.MaterialIndex);
                    csv.WriteField(footing.Material2Index);
                    csv.WriteField(footing.MType);
                    csv.WriteField(footing.ProType);
                    csv.WriteField(footing.Thickness);
                    csv.WriteField(footing.SoilIndex);
                    csv.WriteField(footing.BaseLevel);
                    csv.WriteField(footing.BaseLevelType);
                    csv.WriteField(footing.Length);
                    csv.WriteField(footing.Width);
                    csv.WriteField(footing.Modifiers.F11);
                    csv.WriteField(footing.Modifiers.F22);
                    csv.WriteField(footing.Modifiers.F12);
                    csv.WriteField(footing.Modifiers.M11);
                    csv.WriteField(footing.Modifiers.M22);
                    csv.WriteField(footing.Modifiers.M12);
                    csv.WriteField(footing.Modifiers.V13);
                    csv.WriteField(footing.Modifiers.V23);
                    csv.WriteField(footing.Modifiers.Mass);
                    csv.WriteField(footing.Modifiers.Weight);
                    csv.NextRecord();
                }
                #endregion ================= Footings_CSV =========================================================================================

                #region =================  Soils_CSV =========================================================================================

                csv.WriteField("=== SOIL ===");
                csv.NextRecord();
                csv.WriteField("SoilNumber");
                csv.WriteField(Soil.Number);
                csv.NextRecord();

                // 13 names; soil rows have 14 fields, with the index first. Missing soils are
                // skipped, as footings are.
                string[] columnSoils = { "Name", "Type", "WperV", "MperV", "Capacity", "EModule", "HStiff", "e0", "Cc", "Cr", "GModule", "VS", "A" };

                foreach (var item in columnSoils)
                {
                    csv.WriteField($"{item}");
                }
                csv.NextRecord();

                for (int i = 1; i <= Soil.Number; i++)
                {
                    if (!MIBEZO.Core.Model.SoilStoreAccess.TryGetSoil(i, out var soil) || soil == null)
                        continue;

                    csv.WriteField(i);
                    csv.WriteField(soil.Name);
                    csv.WriteField(soil.Type);
                    // The header names WperV and MperV; the values written under them are
                    // WeightPerVolume and MassPerVolume.
                    csv.WriteField(soil.WeightPerVolume);
                    csv.WriteField(soil.MassPerVolume);
                    csv.WriteField(soil.Capacity);
                    csv.WriteField(soil.EModule);
                    csv.WriteField(soil.HStiff);
                    csv.WriteField(soil.e0);
                    csv.WriteField(soil.Cc);
                    csv.WriteField(soil.Cr);
                    csv.WriteField(soil.GModule);
                    csv.WriteField(soil.VS);
                    csv.WriteField(soil.A);
                    csv.NextRecord();
                }
                #endregion ================= Soils_CSV =========================================================================================

                #region ================= LayersCSV ================================================================================================
                csv.WriteField("=== LAYERS ===");
                csv.NextRecord();
                csv.WriteField("LayerNumber");
                csv.WriteField(LayerObject.Number);
                csv.NextRecord();

                // Four names head four-field rows. This is one of the tables where header and data
                // line up without an index.
                csv.WriteField("Visible"); csv.WriteField("Enabled"); csv.WriteField("Name"); csv.WriteField("ColorName");
                csv.NextRecord();

                // Layer rows carry no index field; the position of a row gives its layer number,
                // starting at 1.
                for (int i = 1; i <= LayerObject.Number; i++)
                {
                    // LayerObject's four arrays are read at indices 1 to LayerObject.Number, so
                    // each needs Number + 1 elements.
                    csv.WriteField(LayerObject.Visible[i]); csv.WriteField(LayerObject.Enabled[i]); csv.WriteField(LayerObject.Name[i]); csv.WriteField(LayerObject.ColorName[i]);
                    csv.NextRecord();
                }
                #endregion ================= LayersCSV =============================================================================================

                #region =================  StairSectionCSV ================================================================================================
                csv.WriteField("=== STAIR SECTIONS ===");
                csv.NextRecord();
                csv.WriteField("StairSectionNumber");
                csv.WriteField(StairSection.Number);
                csv.NextRecord();

                // 32 names, matching the 32 fields of each stair section row, which starts with
                // LABEL.
                string[] fixStairSec = { "LABEL", "D", "B", "A", "I33", "Z33", "AS3", "I22", "Z22", "AS2", "J", "X", "Y", "S33POS", "S33NEG", "S22POS", "S22NEG", "R33", "R22", "Material", "ModifiersArea", "ModifiersShear2", "ModifiersShear3", "ModifiersTorsional", "ModifiersI2", "ModifiersI3", "ModifiersMass", "ModifiersWeight", "RebarMaterial1", "RebarMaterial2", "CoverTop", "CoverBottom" };

                foreach (var item in fixStairSec)
                {
                    csv.WriteField(item);
                }
                csv.NextRecord();

                for (int i = 1; i <= StairSection.Number; i++)
                {
                    // A missing stair section leaves no data fields, but the NextRecord call after
                    // the block still writes an empty record. The count of records therefore stays
                    // equal to StairSectionNumber.
                    if (!MIBEZO.Core.Model.StairSectionStoreAccess.TryGet(i, out var sec) || sec == null) continue;
                    {
                        // Stair section rows do not start with an index, unlike frame, shell or
                        // section rows.
                        csv.WriteField(sec.LABEL);
                        csv.WriteField(sec.D);
                        csv.WriteField(sec.B);
                        csv.WriteField(sec.A);
                        csv.WriteField(sec.I33);
                        csv.WriteField(sec.Z33);
                        csv.WriteField(sec.AS3);
                        csv.WriteField(sec.I22);
                        csv.WriteField(sec.Z22);
                        csv.WriteField(sec.AS2);
                        csv.WriteField(sec.J);
                        csv.WriteField(sec.X);
                        csv.WriteField(sec.Y);
                        csv.WriteField(sec.S33POS);
                        csv.WriteField(sec.S33NEG);
                        csv.WriteField(sec.S22POS);
                        csv.WriteField(sec.S22NEG);
                        csv.WriteField(sec.R33);
                        csv.WriteField(sec.R22);
                        csv.WriteField(sec.Material);
                        csv.WriteField(sec.ModifiersArea);
                        csv.WriteField(sec.ModifiersShear2);
                        csv.WriteField(sec.ModifiersShear3);
                        csv.WriteField(sec.ModifiersTorsional);
                        csv.WriteField(sec.ModifiersI2);
                        csv.WriteField(sec.ModifiersI3);
                        csv.WriteField(sec.ModifiersMass);
                        csv.WriteField(sec.ModifiersWeight);
                        csv.WriteField(sec.RebarMaterial1);
                        csv.WriteField(sec.RebarMaterial2);
                        csv.WriteField(sec.CoverTop);
                        csv.WriteField(sec.CoverBottom);
                    }
                    // The continue above jumps past this call, so a missing stair section leaves
                    // no record at all. The rows present can then be fewer than
                    // StairSectionNumber, and rows carry no index to show which ones are missing.
                    csv.NextRecord();
                }
                #endregion =============== StairSectionCSV ================================================================================================
                #region =================  Stairs (CSV) ================================================================================================
                csv.WriteField("=== STAIRS ===");
                csv.NextRecord();
                csv.WriteField("StairNumber");
                // Stair.Number sets how many stair blocks follow. There is no table header; each
                // block is a run of labelled rows.
                csv.WriteField(Stair.Number);
                csv.NextRecord();

                for (int i = 1; i <= Stair.Number; i++)
                {
                    // Stair elements come straight from the main form's array. The cast throws if
                    // f1 is not a MainForm, and reading StairElement[i] fails if slot i is null.
                    StairElements st = ((MainForm)f1).StairElement[i];

                    csv.WriteField("StairID");
                    csv.WriteField(i);
                    csv.NextRecord();

                    csv.WriteField("Name");
                    csv.WriteField(st.Name);
                    csv.NextRecord();

                    // PointNumbers is written and then bounds both the point rows and the
                    // reinforcement rows of this stair.
                    csv.WriteField("PointNumbers");
                    csv.WriteField(st.PointNumbers);
                    csv.NextRecord();

                    // This four-name row is repeated inside each stair block, once, just before
                    // that stair's point rows.
                    csv.WriteField("Point");
                    csv.WriteField("X");
                    csv.WriteField("Y");
                    csv.WriteField("Z");
                    csv.NextRecord();
                    for (int j = 1; j <= st.PointNumbers; j++)
                    {
                        csv.WriteField(j);
                        csv.WriteField(st.PointXR[j]);
                        csv.WriteField(st.PointYR[j]);
                        csv.WriteField(st.PointZR[j]);
                        csv.NextRecord();
                    }

                    csv.WriteField("Section");
                    csv.WriteField(st.Section);
                    csv.NextRecord();

                    csv.WriteField("Width");
                    csv.WriteField(st.Width);
                    csv.NextRecord();

                    csv.WriteField("Height");
                    csv.WriteField(st.Height);
                    csv.NextRecord();

                    csv.WriteField("StepsNumber");
                    csv.WriteField(st.StepsNumber);
                    csv.NextRecord();

                    csv.WriteField("StepHeight");
                    csv.WriteField(st.StepHeight);
                    csv.NextRecord();

                    csv.WriteField("StepWidth");
                    csv.WriteField(st.StepWidth);
                    csv.NextRecord();

                    // --- Frame Loads (D) ---
                    csv.WriteField("LoadDNumber");
                    // Stairs keep their own load lists on the element, separate from the frame
                    // load getters on the bridge.
                    csv.WriteField(st.LoadDNumber);
                    csv.NextRecord();
                    for (int j = 1; j <= st.LoadDNumber; j++)
                    {
                        // A stair LoadD row has 15 fields, one fewer than a frame LoadD row,
                        // because it does not repeat the stair index.
                        csv.WriteField("LoadD");
                        csv.WriteField(j);
                        csv.WriteField(st.LoadDValue1[j]);
                        csv.WriteField(st.LoadDValue2[j]);
                        csv.WriteField(st.LoadDValue3[j]);
                        csv.WriteField(st.LoadDValue4[j]);
                        csv.WriteField(st.LoadDDistance1[j]);
                        csv.WriteField(st.LoadDDistance2[j]);
                        csv.WriteField(st.LoadDDistance3[j]);
                        csv.WriteField(st.LoadDDistance4[j]);
                        csv.WriteField(st.LoadDType[j]);
                        csv.WriteField(st.LoadDUniform[j]);
                        csv.WriteField(st.LoadDDirection[j]);
                        csv.WriteField(st.LoadDPattern[j]);
                        csv.WriteField(st.LoadDStyle[j]);
                        csv.NextRecord();
                    }

                    // --- Frame Loads (P) ---
                    csv.WriteField("LoadPNumber");
                    csv.WriteField(st.LoadPNumber);
                    csv.NextRecord();
                    for (int j = 1; j <= st.LoadPNumber; j++)
                    {
                        // A stair LoadP row has 8 fields: the label, j and six values.
                        csv.WriteField("LoadP");
                        csv.WriteField(j);
                        csv.WriteField(st.LoadPValue[j]);
                        csv.WriteField(st.LoadPDistance[j]);
                        csv.WriteField(st.LoadPType[j]);
                        csv.WriteField(st.LoadPDirection[j]);
                        csv.WriteField(st.LoadPPattern[j]);
                        csv.WriteField(st.LoadPStyle[j]);
                        csv.NextRecord();
                    }

                    // --- Reinforcement ---
                    csv.WriteField("Reinforcement");
                    // This header row starts with the text Reinforcement and names eight bar
                    // columns. The rows below carry j in that first place.
                    csv.WriteField("SpanBarsNUP");
                    csv.WriteField("SpanBarsDUP");
                    csv.WriteField("SpanBarsNDN");
                    csv.WriteField("SpanBarsDDN");
                    csv.WriteField("SupportBarsNUP");
                    csv.WriteField("SupportBarsDUP");
                    csv.WriteField("SupportBarsNDN");
                    csv.WriteField("SupportBarsDDN");
                    csv.NextRecord();
                    // Reinforcement rows are written per stair point, 1..PointNumbers, so the bar
                    // arrays must be sized to the point count.
                    for (int j = 1; j <= st.PointNumbers; j++)
                    {
                        csv.WriteField(j);
                        csv.WriteField(st.SpanBarsNUP[j]);
                        csv.WriteField(st.SpanBarsDUP[j]);
                        csv.WriteField(st.SpanBarsNDN[j]);
                        csv.WriteField(st.SpanBarsDDN[j]);
                        csv.WriteField(st.SupportBarsNUP[j]);
                        csv.WriteField(st.SupportBarsDUP[j]);
                        csv.WriteField(st.SupportBarsNDN[j]);
                        csv.WriteField(st.SupportBarsDDN[j]);
                        csv.NextRecord();
                    }

                    // --- Groups ---
                    csv.WriteField("GroupNUM");
                    // GroupNUM sets how many GroupIN rows follow. Group comes after them as the
                    // last row of the block, so a stair with 4 points, no loads and 1 group writes
                    // 7 + 5 + 1 + 1 + 1 + 5 + 1 + 1 + 1 = 23 records.
                    csv.WriteField(st.GroupNUM);
                    csv.NextRecord();
                    for (int j = 1; j <= st.GroupNUM; j++)
                    {
                        csv.WriteField("GroupIN");
                        csv.WriteField(st.GroupIN[j]);
                        csv.NextRecord();
                    }

                    csv.WriteField("Group");
                    csv.WriteField(st.Group);
                    csv.NextRecord();
                }
                #endregion ===============Stairs==========================================================================================================
                #region ================= ArchitecturalShells (CSV) ================================================================================

                csv.WriteField("=== ARCHITECTURAL SHELLS ===");
                csv.NextRecord();
                csv.WriteField("ShellArchNumber");
                csv.WriteField(ShellArch.Number);
                csv.NextRecord();

                for (int i = 1; i <= ShellArch.Number; i++)
                {
                    // Each architectural shell block starts with its ID row and ends with
                    // TopOffset. Its length depends on PointNumbers and GroupInCount: 3 points and
                    // no groups give 4 + 1 + 3 + 1 + 6 = 15 records.
                    csv.WriteField("ArchShellID");
                    csv.WriteField(i);
                    csv.NextRecord();

                    csv.WriteField("Section");
                    // EnsureShellArch(i) is called for every field and every loop test. Each call
                    // has to return the same shell, or one block would mix values from different
                    // shells.
                    csv.WriteField(MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(i).SectionIndex);
                    csv.NextRecord();

                    csv.WriteField("Inversed");
                    csv.WriteField(MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(i).Inversed);
                    csv.NextRecord();

                    csv.WriteField("PointNumbers");
                    csv.WriteField(MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(i).PointNumbers);
                    csv.NextRecord();

                    csv.WriteField("Point");
                    csv.WriteField("X");
                    csv.WriteField("Y");
                    csv.WriteField("Z");
                    csv.NextRecord();
                    for (int j = 1; j <= MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(i).PointNumbers; j++)
                    {
                        csv.WriteField(j);
                        // Points are 1-based, so PointXReal, PointYReal and PointZReal each need
                        // PointNumbers + 1 elements.
                        csv.WriteField(MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(i).PointXReal[j]);
                        csv.WriteField(MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(i).PointYReal[j]);
                        csv.WriteField(MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(i).PointZReal[j]);
                        csv.NextRecord();
                    }

                    csv.WriteField("GroupNUM");
                    // The label says GroupNUM, but the value is GroupInCount, which also bounds
                    // the GroupIN loop below.
                    csv.WriteField(MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(i).GroupInCount);
                    csv.NextRecord();
                    for (int j = 1; j <= MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(i).GroupInCount; j++)
                    {
                        csv.WriteField("GroupIN");
                        csv.WriteField(MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(i).GroupIn[j]);
                        csv.NextRecord();
                    }
                    csv.WriteField("Group");
                    // The label Group carries the shell's GroupIndex.
                    csv.WriteField(MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(i).GroupIndex);
                    csv.NextRecord();

                    csv.WriteField("LevelBound");
                    csv.WriteField(MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(i).LevelBound);
                    csv.NextRecord();
                    csv.WriteField("BottomStory");
                    csv.WriteField(MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(i).BottomStory);
                    csv.NextRecord();
                    csv.WriteField("BottomOffset");
                    // BottomOffset is turned into text with the invariant culture before writing.
                    // The field is then a string with '.' as the decimal separator, rather than a
                    // number formatted by the writer; TopOffset below is handled the same way.
                    csv.WriteField(MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(i).BottomOffset.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    csv.NextRecord();
                    csv.WriteField("TopStory");
                    csv.WriteField(MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(i).TopStory);
                    csv.NextRecord();
                    csv.WriteField("TopOffset");
                    csv.WriteField(MIBEZO.Core.Model.ShellArchStoreAccess.EnsureShellArch(i).TopOffset.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    csv.NextRecord();
                }
                #endregion ================= ArchitecturalShells (CSV) ================================================================================

                #region =================  Diaphragms (CSV) ===========================================================================================
                csv.WriteField("=== DIAPHRAGMS ===");
                csv.NextRecord();
                csv.WriteField("DiaphragmNumber");
                csv.WriteField(Diaphragms.Number);
                csv.NextRecord();

                // Two names head three-field rows, with the index first.
                csv.WriteField("Name");
                csv.WriteField("Rigid");
                csv.NextRecord();

                for (int i = 1; i <= Diaphragms.Number; i++)
                {
                    csv.WriteField(i);
                    // Name[i] and Rigid[i] are read at indices 1 to Diaphragms.Number, so both
                    // arrays need Number + 1 elements.
                    csv.WriteField(Diaphragms.Name[i]);
                    csv.WriteField(Diaphragms.Rigid[i]);
                    csv.NextRecord();
                }
                #endregion ================= Diaphragms_CSV  ===========================================================================

                #region ==================== Strips (CSV) ===========================================================================
                csv.WriteField("=== STRIPS ===");
                csv.NextRecord();
                csv.WriteField("StripNumber");
                csv.WriteField(Strip.Number);
                csv.NextRecord();

                // Strip data is read from the static Strip arrays, indexed either by [strip] or by
                // [strip, item].
                for (int i = 1; i <= Strip.Number; i++)
                {
                    // Strip blocks put one labelled value on each row. A reader has to follow the
                    // same fixed order and the same counts used here.
                    csv.WriteField("StripID"); csv.WriteField(i); csv.NextRecord();
                    csv.WriteField("Name"); csv.WriteField(Strip.Name[i]); csv.NextRecord();
                    csv.WriteField("duplicated"); csv.WriteField(Strip.duplicated[i]); csv.NextRecord();
                    csv.WriteField("Type"); csv.WriteField(Strip.Type[i]); csv.NextRecord();
                    // SegmentNumber sets both the number of points, SegmentNumber + 1, and the
                    // number of segments for this strip.
                    csv.WriteField("SegmentNumber"); csv.WriteField(Strip.SegmentNumber[i]); csv.NextRecord();

                    // Points 
                    for (int j = 1; j <= Strip.SegmentNumber[i] + 1; j++)
                    {
                        // Each point takes three rows. A strip with 2 segments writes 3 points and
                        // so 9 point rows, and the point arrays need a second dimension of at
                        // least SegmentNumber + 2.
                        csv.WriteField("PointX"); csv.WriteField(Strip.PointX[i, j]); csv.NextRecord();
                        csv.WriteField("PointY"); csv.WriteField(Strip.PointY[i, j]); csv.NextRecord();
                        csv.WriteField("PointZ"); csv.WriteField(Strip.PointZ[i, j]); csv.NextRecord();
                    }

                    // Segments
                    for (int j = 1; j <= Strip.SegmentNumber[i]; j++)
                    {
                        // The "Segment" label and index have no NextRecord call after them, so
                        // they share a row with the AutoW field pair that follows.
                        csv.WriteField("Segment"); csv.WriteField(j);
                        // Each segment takes six records. The first record holds four fields:
                        // Segment, j, AutoW and its value.
                        csv.WriteField("AutoW"); csv.WriteField(Strip.AutoW[i, j]); csv.NextRecord();
                        csv.WriteField("stWL"); csv.WriteField(Strip.stWL[i, j]); csv.NextRecord();
                        csv.WriteField("stWR"); csv.WriteField(Strip.stWR[i, j]); csv.NextRecord();
                        csv.WriteField("enWL"); csv.WriteField(Strip.enWL[i, j]); csv.NextRecord();
                        csv.WriteField("enWR"); csv.WriteField(Strip.enWR[i, j]); csv.NextRecord();
                        csv.WriteField("SegmentL"); csv.WriteField(Strip.SegmentL[i, j]); csv.NextRecord();
                    }

                    // Design Properties
                    csv.WriteField("designMe"); csv.WriteField(Strip.designMe[i]); csv.NextRecord();
                    csv.WriteField("designType"); csv.WriteField(Strip.designType[i]); csv.NextRecord();
                    csv.WriteField("Rebar"); csv.WriteField(Strip.Rebar[i]); csv.NextRecord();
                    csv.WriteField("CoverType"); csv.WriteField(Strip.CoverType[i]); csv.NextRecord();
                    csv.WriteField("CoverTop"); csv.WriteField(Strip.CoverTop[i]); csv.NextRecord();
                    csv.WriteField("CoverBottom"); csv.WriteField(Strip.CoverBottom[i]); csv.NextRecord();
                    // Seven design rows end before the loads: designMe, designType, Rebar,
                    // CoverType, CoverTop, CoverBottom and RedusedLive.
                    csv.WriteField("RedusedLive"); csv.WriteField(Strip.RedusedLive[i]); csv.NextRecord();

                    // Loads
                    for (int j = 1; j < 20; j++)
                    {
                        // The loop test is j < 20, so j runs from 1 to 19 and each strip gets 19
                        // PartLoadF rows. In total a strip writes 34 + 9 × SegmentNumber records;
                        // 2 segments give 52.
                        csv.WriteField("PartLoadF"); csv.WriteField(Strip.PartLoadF[i, j]); csv.NextRecord();
                    }
                }
                #endregion ======================= Strips_CSV  =========================================================================================

                #region =================  Groups_CSV  =========================================================================================
                // Only the group count is written; this section contains no group rows.
                csv.WriteField("=== GROUPS ===");
                csv.NextRecord();
                csv.WriteField("GroupsNumber");
                csv.WriteField(Groups.Number);
                csv.NextRecord();
                #endregion =================  Groups_CSV ==========================================================================================

                #region =========== GroupsElements_CSV ==============
                csv.WriteField("=== GROUPS ELEMENTS ===");
                csv.NextRecord();
                csv.WriteField("GroupsElementsNumber");
                csv.WriteField(GroupsElements.Number);
                csv.NextRecord();

                // Four names head five-field rows, with the index first.
                csv.WriteField("Name");
                csv.WriteField("ColorR");
                csv.WriteField("ColorG");
                csv.WriteField("ColorB");
                csv.NextRecord();
                for (int i = 1; i <= GroupsElements.Number; i++)
                {
                    csv.WriteField(i);
                    csv.WriteField(GroupsElements.Name[i]);
                    csv.WriteField(GroupsElements.ColorR[i]);
                    csv.WriteField(GroupsElements.ColorG[i]);
                    csv.WriteField(GroupsElements.ColorB[i]);
                    csv.NextRecord();
                }
                #endregion

                #region ==================== ShellMesh (CSV) ===========================================================================================
                csv.WriteField("=== SHELL MESH ===");
                csv.NextRecord();
                // The shell mesh settings have no count row of their own. They write one block per
                // shell, 1..ShellCount, the same count used in the SHELLS section.
                for (int i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount(); i++)
                {
                    // Each shell block has 6 setting rows before its mesh lines and 6 after them.
                    // With 3 X lines and 2 Y lines the block takes 17 records.
                    csv.WriteField("ShellID"); csv.WriteField(i); csv.NextRecord();
                    csv.WriteField("MeshType"); csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshType(i)); csv.NextRecord();
                    csv.WriteField("MeshEdgeRestraint"); csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshEdgeRestraint(i)); csv.NextRecord();
                    csv.WriteField("MeshDistance"); csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshDistance(i)); csv.NextRecord();
                    csv.WriteField("NumberOfMeshLinesX"); csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(i)); csv.NextRecord();
                    csv.WriteField("NumberOfMeshLinesY"); csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(i)); csv.NextRecord();

                    // The X line count is read from the bridge again at every test and must equal
                    // the value written in the NumberOfMeshLinesX row.
                    for (int j = 1; j <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(i); j++)
                    {
                        // A mesh line row has 8 fields: the label, j and six coordinates.
                        csv.WriteField("MeshLineX"); csv.WriteField(j);
                        // Each mesh line row holds the start point (x1, y1, z1) followed by the
                        // end point (x2, y2, z2).
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXx1(i, j)); csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXy1(i, j)); csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXz1(i, j));
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXx2(i, j)); csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXy2(i, j)); csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineXz2(i, j));
                        csv.NextRecord();
                    }
                    for (int j = 1; j <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(i); j++)
                    {
                        csv.WriteField("MeshLineY"); csv.WriteField(j);
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYx1(i, j)); csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYy1(i, j)); csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYz1(i, j));
                        csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYx2(i, j)); csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYy2(i, j)); csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshLineYz2(i, j));
                        csv.NextRecord();
                    }

                    csv.WriteField("MeshatBeams"); csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshAtBeams(i)); csv.NextRecord();
                    csv.WriteField("MeshatWallEdges"); csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshAtWallEdges(i)); csv.NextRecord();
                    csv.WriteField("MeshatGrids"); csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshAtGrids(i)); csv.NextRecord();
                    csv.WriteField("FurtherMesh"); csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellFurtherMesh(i)); csv.NextRecord();
                    csv.WriteField("FurtherMeshVal"); csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellFurtherMeshVal(i)); csv.NextRecord();
                    csv.WriteField("AutoEdgeConstraints"); csv.WriteField(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellAutoEdgeConstraints(i)); csv.NextRecord();
                }
                #endregion ==================== ShellMesh_CSV ===========================================================================================

                #region ==================== JointMesh (CSV) ===========================================================================================
                csv.WriteField("=== JOINT MESH ===");
                csv.NextRecord();
                csv.WriteField("JointMeshNumber");
                csv.WriteField(JointMesh.Number);
                csv.NextRecord();

                // Four names head four-field rows. Joint mesh rows have no index, so a row's
                // position gives the mesh joint number.
                csv.WriteField("InShell"); csv.WriteField("X"); csv.WriteField("Y"); csv.WriteField("Z");
                csv.NextRecord();

                for (int i = 1; i <= JointMesh.Number; i++)
                {
                    // InShell[i] and the XReal, YReal and ZReal arrays are read at indices 1 to
                    // JointMesh.Number.
                    csv.WriteField(JointMesh.InShell[i]);
                    csv.WriteField(JointMesh.XReal[i]);
                    csv.WriteField(JointMesh.YReal[i]);
                    csv.WriteField(JointMesh.ZReal[i]);
                    csv.NextRecord();
                }
                #endregion ==================== JointMesh_CSV ===========================================================================================

                #region ==================== ShellMesh (CSV) ===========================================================================================
                // This marker shares its opening text with the earlier SHELL MESH marker and adds
                // ELEMENTS. A reader that matches markers by prefix could confuse the two, so it
                // has to compare the whole text.
                csv.WriteField("=== SHELL MESH ELEMENTS ===");
                csv.NextRecord();
                csv.WriteField("ShellMeshNumber");
                csv.WriteField(ShellMesh.Number);
                csv.NextRecord();

                // Each mesh element writes its InShell and PointNumbers rows, then PointNumbers
                // "JointNo" rows.
                for (int i = 1; i <= ShellMesh.Number; i++)
                {
                    // Mesh elements have no ID row. Each element starts with its InShell row, so
                    // its position in the section gives the element number.
                    csv.WriteField("InShell"); csv.WriteField(ShellMesh.InShell[i]); csv.NextRecord();
                    csv.WriteField("PointNumbers"); csv.WriteField(ShellMesh.PointNumbers[i]); csv.NextRecord();

                    // JointNo[i, j] is read for j from 1 to PointNumbers[i]; a 4-point element
                    // writes 6 records in all.
                    for (int j = 1; j <= ShellMesh.PointNumbers[i]; j++)
                    {
                        csv.WriteField("JointNo"); csv.WriteField(ShellMesh.JointNo[i, j]); csv.NextRecord();
                    }
                }
                #endregion ==================== ShellMesh_CSV ===========================================================================================

                #region =========== Jaez (Beams) CSV ==============
                csv.WriteField("=== JAEZ (BEAMS) ===");
                csv.NextRecord();
                csv.WriteField("JaezNumber"); csv.WriteField(Jaez.Number); csv.NextRecord();

                // As with stairs, each block reads element i from an array on the main form, here
                // JaezElement, with the same cast of f1.
                for (int i = 1; i <= Jaez.Number; i++)
                {
                    JaezElements jz = ((MainForm)f1).JaezElement[i];

                    csv.WriteField("JaezID"); csv.WriteField(i); csv.NextRecord();
                    csv.WriteField("Name"); csv.WriteField(jz.Name); csv.NextRecord();
                    csv.WriteField("Type"); csv.WriteField(jz.Type); csv.NextRecord();
                    // SpanNumber drives several loops below: the span rows, SpanNumber + 1
                    // supports, the per-span reinforcement, and SpanNumber + 1 support
                    // reinforcement blocks.
                    csv.WriteField("SpanNumber"); csv.WriteField(jz.SpanNumber); csv.NextRecord();

                    // startANY runs on across all spans of this beam, so anystart is indexed by
                    // the running count of span beams, not by [span, beam]. For example, spans
                    // holding 2 and 3 beams use anystart[1..5].
                    int startANY = 0;

                    // Spans
                    for (int j = 1; j <= jz.SpanNumber; j++)
                    {
                        // Each span starts with a Span row of its own, followed by seven value
                        // rows and then SpanBeamsNumber pairs of SpanBeam and anystart rows.
                        csv.WriteField("Span"); csv.WriteField(j); csv.NextRecord();
                        csv.WriteField("Length"); csv.WriteField(jz.SpanLength[j]); csv.NextRecord();
                        csv.WriteField("Section"); csv.WriteField(jz.SpanSection[j]); csv.NextRecord();
                        csv.WriteField("CoverTop"); csv.WriteField(jz.SpanCoverTop[j]); csv.NextRecord();
                        csv.WriteField("CoverBottom"); csv.WriteField(jz.SpanCoverBottom[j]); csv.NextRecord();
                        csv.WriteField("CoverLeft"); csv.WriteField(jz.SpanCoverLeft[j]); csv.NextRecord();
                        csv.WriteField("CoverRight"); csv.WriteField(jz.SpanCoverRight[j]); csv.NextRecord();
                        csv.WriteField("SpanBeamsNumber"); csv.WriteField(jz.SpanBeamsNumber[j]); csv.NextRecord();

                        for (int k = 1; k <= jz.SpanBeamsNumber[j]; k++)
                        {
                            // startANY is increased before the read, so the first anystart read is
                            // at index 1, not 0.
                            startANY++;
                            csv.WriteField("SpanBeam"); csv.WriteField(jz.SpanBeams[j, k]); csv.NextRecord();
                            csv.WriteField("anystart"); csv.WriteField(jz.anystart[startANY]); csv.NextRecord();
                        }
                    }

                    // Supports
                    for (int j = 1; j <= jz.SpanNumber + 1; j++)
                    {
                        // With 3 spans this loop writes 4 SupportNO/SupportWidth pairs, 8 rows.
                        csv.WriteField("SupportNO"); csv.WriteField(jz.SupportNO[j]); csv.NextRecord();
                        // The label is SupportWidth, while the array read is SupportWeidth.
                        csv.WriteField("SupportWidth"); csv.WriteField(jz.SupportWeidth[j]); csv.NextRecord();
                    }

                    // st is a new int local holding SpanNumber for the two loops below. It is
                    // separate from the stair element variable of the same name in the stairs
                    // loop, which is out of scope here.
                    int st = jz.SpanNumber;

                    // Shear Rebar
                    for (int j = 1; j <= st; j++)
                    {
                        // Each span's reinforcement starts with SpanShear and j, then 9
                        // ShearDis/Z1/Z2 rows, 2 ShearX rows and three bar groups. With 2 up
                        // groups, 1 down group and 1 shear group the span writes 1 + 9 + 2 + 7 + 4
                        // + 5 = 28 records.
                        csv.WriteField("SpanShear"); csv.WriteField(j); csv.NextRecord();
                        // Each span writes three ShearDis/Z1/Z2 groups, k = 1..3, followed by two
                        // ShearX values.
                        for (int k = 1; k <= 3; k++)
                        {
                            // These rows have three fields: the label, k, and the value from
                            // [span, k].
                            csv.WriteField("ShearDis"); csv.WriteField(k); csv.WriteField(jz.SpanShearDis[j, k]); csv.NextRecord();
                            csv.WriteField("ShearZ1"); csv.WriteField(k); csv.WriteField(jz.SpanShearZ1[j, k]); csv.NextRecord();
                            csv.WriteField("ShearZ2"); csv.WriteField(k); csv.WriteField(jz.SpanShearZ2[j, k]); csv.NextRecord();
                        }
                        // SpanShearX is read only at [j, 1] and [j, 2].
                        csv.WriteField("ShearX1"); csv.WriteField(jz.SpanShearX[j, 1]); csv.NextRecord();
                        csv.WriteField("ShearX2"); csv.WriteField(jz.SpanShearX[j, 2]); csv.NextRecord();

                        // Up Rebar
                        csv.WriteField("BarsSpUpGR"); csv.WriteField(jz.BarsSpUpGR[j]); csv.NextRecord();
                        // BarsSpUpGR[j] bounds this loop, and each k writes three rows: No, D,
                        // then Ki. The down group below uses the same three-row pattern, bounded
                        // by BarsSpDnGR[j].
                        for (int k = 1; k <= jz.BarsSpUpGR[j]; k++)
                        {
                            csv.WriteField("BarsSpUpNo"); csv.WriteField(jz.BarsSpUpNo[j, k]); csv.NextRecord();
                            csv.WriteField("BarsSpUpD"); csv.WriteField(jz.BarsSpUpD[j, k]); csv.NextRecord();
                            csv.WriteField("BarsSpUpKi"); csv.WriteField(jz.BarsSpUpKi[j, k]); csv.NextRecord();
                        }

                        // Down Rebar
                        csv.WriteField("BarsSpDnGR"); csv.WriteField(jz.BarsSpDnGR[j]); csv.NextRecord();
                        for (int k = 1; k <= jz.BarsSpDnGR[j]; k++)
                        {
                            csv.WriteField("BarsSpDnNo"); csv.WriteField(jz.BarsSpDnNo[j, k]); csv.NextRecord();
                            csv.WriteField("BarsSpDnD"); csv.WriteField(jz.BarsSpDnD[j, k]); csv.NextRecord();
                            csv.WriteField("BarsSpDnKi"); csv.WriteField(jz.BarsSpDnKi[j, k]); csv.NextRecord();
                        }

                        // Shear Rebar
                        csv.WriteField("ShearBarsSpGR"); csv.WriteField(jz.ShearBarsSpGR[j]); csv.NextRecord();
                        // Shear bar groups write four rows per k, with a Dis row added after Ki.
                        for (int k = 1; k <= jz.ShearBarsSpGR[j]; k++)
                        {
                            csv.WriteField("ShearBarsSpNo"); csv.WriteField(jz.ShearBarsSpNo[j, k]); csv.NextRecord();
                            csv.WriteField("ShearBarsSpD"); csv.WriteField(jz.ShearBarsSpD[j, k]); csv.NextRecord();
                            csv.WriteField("ShearBarsSpKi"); csv.WriteField(jz.ShearBarsSpKi[j, k]); csv.NextRecord();
                            csv.WriteField("ShearBarsSpDis"); csv.WriteField(jz.ShearBarsSpDis[j, k]); csv.NextRecord();
                        }
                    }

                    // Supports Rebar
                    for (int j = 1; j <= st + 1; j++)
                    {
                        // Support blocks run to st + 1, one more than the spans. Each holds four
                        // groups, BarsSuUp, BarsSuDn, ShearBarsSuL and ShearBarsSuR, so a support
                        // with every group empty still writes 5 records.
                        csv.WriteField("Support"); csv.WriteField(j); csv.NextRecord();

                        // Up
                        csv.WriteField("BarsSuUpGR"); csv.WriteField(jz.BarsSuUpGR[j]); csv.NextRecord();
                        for (int k = 1; k <= jz.BarsSuUpGR[j]; k++)
                        {
                            csv.WriteField("BarsSuUpNo"); csv.WriteField(jz.BarsSuUpNo[j, k]); csv.NextRecord();
                            csv.WriteField("BarsSuUpD"); csv.WriteField(jz.BarsSuUpD[j, k]); csv.NextRecord();
                            csv.WriteField("BarsSuUpKi"); csv.WriteField(jz.BarsSuUpKi[j, k]); csv.NextRecord();
                        }

                        // Down
                        csv.WriteField("BarsSuDnGR"); csv.WriteField(jz.BarsSuDnGR[j]); csv.NextRecord();
                        for (int k = 1; k <= jz.BarsSuDnGR[j]; k++)
                        {
                            csv.WriteField("BarsSuDnNo"); csv.WriteField(jz.BarsSuDnNo[j, k]); csv.NextRecord();
                            csv.WriteField("BarsSuDnD"); csv.WriteField(jz.BarsSuDnD[j, k]); csv.NextRecord();
                            csv.WriteField("BarsSuDnKi"); csv.WriteField(jz.BarsSuDnKi[j, k]); csv.NextRecord();
                        }

                        // Left Shear
                        csv.WriteField("ShearBarsSuLGR"); csv.WriteField(jz.ShearBarsSuLGR[j]); csv.NextRecord();
                        // The L and R shear groups write four rows per k, like the span shear
                        // groups.
                        for (int k = 1; k <= jz.ShearBarsSuLGR[j]; k++)
                        {
                            csv.WriteField("ShearBarsSuLNo"); csv.WriteField(jz.ShearBarsSuLNo[j, k]); csv.NextRecord();
                            csv.WriteField("ShearBarsSuLD"); csv.WriteField(jz.ShearBarsSuLD[j, k]); csv.NextRecord();
                            csv.WriteField("ShearBarsSuLKi"); csv.WriteField(jz.ShearBarsSuLKi[j, k]); csv.NextRecord();
                            csv.WriteField("ShearBarsSuLDis"); csv.WriteField(jz.ShearBarsSuLDis[j, k]); csv.NextRecord();
                        }

                        // Right Shear
                        csv.WriteField("ShearBarsSuRGR"); csv.WriteField(jz.ShearBarsSuRGR[j]); csv.NextRecord();
                        for (int k = 1; k <= jz.ShearBarsSuRGR[j]; k++)
                        {
                            csv.WriteField("ShearBarsSuRNo"); csv.WriteField(jz.ShearBarsSuRNo[j, k]); csv.NextRecord();
                            csv.WriteField("ShearBarsSuRD"); csv.WriteField(jz.ShearBarsSuRD[j, k]); csv.NextRecord();
                            csv.WriteField("ShearBarsSuRKi"); csv.WriteField(jz.ShearBarsSuRKi[j, k]); csv.NextRecord();
                            csv.WriteField("ShearBarsSuRDis"); csv.WriteField(jz.ShearBarsSuRDis[j, k]); csv.NextRecord();
                        }
                    }

                    // Torsion Rebar
                    csv.WriteField("ReinforcementBarNumber"); csv.WriteField(jz.ReinforcementBarNumber); csv.NextRecord();
                    // Each torsion bar block is four records plus three per point; a bar with 5
                    // points takes 19 records.
                    for (int j = 1; j <= jz.ReinforcementBarNumber; j++)
                    {
                        // The "Reinf" label and index are followed by "Kind" on the same row,
                        // because no NextRecord is called between them.
                        csv.WriteField("Reinf"); csv.WriteField(j);
                        csv.WriteField("Kind"); csv.WriteField(jz.ReinforcementKind[j]); csv.NextRecord();
                        csv.WriteField("Diameter"); csv.WriteField(jz.ReinforcementDiameter[j]); csv.NextRecord();
                        csv.WriteField("Number"); csv.WriteField(jz.ReinforcementNumber[j]); csv.NextRecord();
                        csv.WriteField("PointNumbers"); csv.WriteField(jz.ReinforcementPointNumbers[j]); csv.NextRecord();

                        for (int k = 1; k <= jz.ReinforcementPointNumbers[j]; k++)
                        {
                            csv.WriteField("PointX"); csv.WriteField(jz.ReinforcementPointXR[j, k]); csv.NextRecord();
                            csv.WriteField("PointY"); csv.WriteField(jz.ReinforcementPointYR[j, k]); csv.NextRecord();
                            csv.WriteField("PointZ"); csv.WriteField(jz.ReinforcementPointZR[j, k]); csv.NextRecord();
                        }
                    }

                    csv.WriteField("ReinforcementBarNumberD"); csv.WriteField(jz.ReinforcementBarNumberD); csv.NextRecord();
                    // The D list writes KindD, InGroupD, DiameterD and PointNumbersD. InGroupD
                    // stands where the list above has its Number row.
                    for (int j = 1; j <= jz.ReinforcementBarNumberD; j++)
                    {
                        // ReinfD and j share their row with KindD, in the same way that Reinf
                        // shares a row with Kind.
                        csv.WriteField("ReinfD"); csv.WriteField(j);
                        csv.WriteField("KindD"); csv.WriteField(jz.ReinforcementKindD[j]); csv.NextRecord();
                        csv.WriteField("InGroupD"); csv.WriteField(jz.ReinforcementInGroupD[j]); csv.NextRecord();
                        csv.WriteField("DiameterD"); csv.WriteField(jz.ReinforcementDiameterD[j]); csv.NextRecord();
                        csv.WriteField("PointNumbersD"); csv.WriteField(jz.ReinforcementPointNumbersD[j]); csv.NextRecord();

                        for (int k = 1; k <= jz.ReinforcementPointNumbersD[j]; k++)
                        {
                            csv.WriteField("PointXD"); csv.WriteField(jz.ReinforcementPointXRD[j, k]); csv.NextRecord();
                            csv.WriteField("PointYD"); csv.WriteField(jz.ReinforcementPointYRD[j, k]); csv.NextRecord();
                            csv.WriteField("PointZD"); csv.WriteField(jz.ReinforcementPointZRD[j, k]); csv.NextRecord();
                        }
                    }

                    // Stirrups
                    csv.WriteField("stirrupsNumber"); csv.WriteField(jz.stirrupsNumber); csv.NextRecord();
                    // Each stirrup block is six records plus three per point. The first record
                    // holds Stirrup, j, InSpan and its value.
                    for (int j = 1; j <= jz.stirrupsNumber; j++)
                    {
                        csv.WriteField("Stirrup"); csv.WriteField(j);
                        csv.WriteField("InSpan"); csv.WriteField(jz.stirrupInSpan[j]); csv.NextRecord();
                        csv.WriteField("InGroup"); csv.WriteField(jz.stirrupInGroup[j]); csv.NextRecord();
                        csv.WriteField("InGroupSub"); csv.WriteField(jz.stirrupInGroupSub[j]); csv.NextRecord();
                        csv.WriteField("InNum"); csv.WriteField(jz.stirrupInNum[j]); csv.NextRecord();
                        csv.WriteField("Diameter"); csv.WriteField(jz.stirrupDiameter[j]); csv.NextRecord();
                        csv.WriteField("PointNumbers"); csv.WriteField(jz.stirrupPointNumbers[j]); csv.NextRecord();

                        for (int k = 1; k <= jz.stirrupPointNumbers[j]; k++)
                        {
                            csv.WriteField("PointXR"); csv.WriteField(jz.stirrupPointXR[j, k]); csv.NextRecord();
                            csv.WriteField("PointYR"); csv.WriteField(jz.stirrupPointYR[j, k]); csv.NextRecord();
                            csv.WriteField("PointZR"); csv.WriteField(jz.stirrupPointZR[j, k]); csv.NextRecord();
                        }
                    }
                }
                #endregion

                #region =========== Aamood (Columns) CSV ==============
                csv.WriteField("=== AAMOOD (COLUMNS) ===");
                csv.NextRecord();
                csv.WriteField("AamoodNumber"); csv.WriteField(Aamood.Number); csv.NextRecord();

                for (int i = 1; i <= Aamood.Number; i++)
                {
                    // AamoodElement[i] is read from the main form in the same way as the stair and
                    // Jaez elements, with the same cast of f1.
                    AamoodElements am = ((MainForm)f1).AamoodElement[i];

                    csv.WriteField("AamoodID"); csv.WriteField(i); csv.NextRecord();
                    csv.WriteField("Name"); csv.WriteField(am.Name); csv.NextRecord();
                    csv.WriteField("Type"); csv.WriteField(am.Type); csv.NextRecord();
                    csv.WriteField("SpanNumber"); csv.WriteField(am.SpanNumber); csv.NextRecord();

                    for (int j = 1; j <= am.SpanNumber; j++)
                    {
                        // The column "Span" label shares its row with the Length pair, unlike the
                        // beam block, where "Span" has a row of its own.
                        csv.WriteField("Span"); csv.WriteField(j);
                        csv.WriteField("Length"); csv.WriteField(am.SpanLength[j]); csv.NextRecord();
                        csv.WriteField("Section"); csv.WriteField(am.SpanSection[j]); csv.NextRecord();
                        // Columns write one Cover value per span, where beams write four separate
                        // covers.
                        csv.WriteField("Cover"); csv.WriteField(am.SpanCover[j]); csv.NextRecord();
                        csv.WriteField("SpanBeamsNumber"); csv.WriteField(am.SpanBeamsNumber[j]); csv.NextRecord();

                        for (int k = 1; k <= am.SpanBeamsNumber[j]; k++)
                        {
                            // Column SpanBeam rows have no anystart row after them, unlike the
                            // beam block.
                            csv.WriteField("SpanBeam"); csv.WriteField(am.SpanBeams[j, k]); csv.NextRecord();
                        }
                    }

                    // SupportNO and SupportWidth pairs run to SpanNumber + 1, as for beams, and
                    // the array read is again SupportWeidth.
                    for (int j = 1; j <= am.SpanNumber + 1; j++)
                    {
                        csv.WriteField("SupportNO"); csv.WriteField(am.SupportNO[j]); csv.NextRecord();
                        csv.WriteField("SupportWidth"); csv.WriteField(am.SupportWeidth[j]); csv.NextRecord();
                    }

                    int st = am.SpanNumber;
                    for (int j = 1; j <= st; j++)
                    {
                        // SpanReinf and j are not ended with NextRecord, so they share a row with
                        // the BarsNumber pair.
                        csv.WriteField("SpanReinf"); csv.WriteField(j);

                        // Wall Rebar
                        csv.WriteField("BarsNumber"); csv.WriteField(am.BarsNumber[j]); csv.NextRecord();
                        csv.WriteField("BarsDiameter"); csv.WriteField(am.BarsDiameter[j]); csv.NextRecord();
                        csv.WriteField("BarsDiameterC"); csv.WriteField(am.BarsDiameterC[j]); csv.NextRecord();
                        csv.WriteField("BarsAmount"); csv.WriteField(am.BarsAmount[j]); csv.NextRecord();
                        csv.WriteField("BarsRatio"); csv.WriteField(am.BarsRatio[j]); csv.NextRecord();
                        csv.WriteField("BarsDistance"); csv.WriteField(am.BarsDistance[j]); csv.NextRecord();

                        // jNo takes BarsNumber[j] and bounds the bar rows. Each bar writes five
                        // rows from [span, bar] arrays, so 4 bars give 20 rows.
                        int jNo = am.BarsNumber[j];
                        for (int k = 1; k <= jNo; k++)
                        {
                            csv.WriteField("BarXR"); csv.WriteField(am.BarXR[j, k]); csv.NextRecord();
                            csv.WriteField("BarYR"); csv.WriteField(am.BarYR[j, k]); csv.NextRecord();
                            csv.WriteField("BarDiR"); csv.WriteField(am.BarDiR[j, k]); csv.NextRecord();
                            csv.WriteField("BarMaterial"); csv.WriteField(am.BarMaterial[j, k]); csv.NextRecord();
                            csv.WriteField("BarED"); csv.WriteField(am.BarED[j, k]); csv.NextRecord();
                        }

                        // Reinforcement (Top/Bottom)
                        csv.WriteField("AsawerDisTop"); csv.WriteField(am.AsawerDisTop[j]); csv.NextRecord();
                        csv.WriteField("AsawerDisMiddle"); csv.WriteField(am.AsawerDisMiddle[j]); csv.NextRecord();
                        csv.WriteField("AsawerDisBottom"); csv.WriteField(am.AsawerDisBottom[j]); csv.NextRecord();

                        csv.WriteField("AsawerSTop"); csv.WriteField(am.AsawerSTop[j]); csv.NextRecord();
                        csv.WriteField("AsawerSMiddle"); csv.WriteField(am.AsawerSMiddle[j]); csv.NextRecord();
                        csv.WriteField("AsawerSBottom"); csv.WriteField(am.AsawerSBottom[j]); csv.NextRecord();

                        csv.WriteField("AsawerDiameter"); csv.WriteField(am.AsawerDiameter[j]); csv.NextRecord();
                        csv.WriteField("AsawerNumber"); csv.WriteField(am.AsawerNumber[j]); csv.NextRecord();

                        // jNo is reused here as the tie count. Each tie writes four corner points,
                        // kk = 1..4, so AsawerX and AsawerY are indexed [span, tie, 1..4].
                        jNo = am.AsawerNumber[j];
                        for (int k = 1; k <= jNo; k++)
                        {
                            for (int kk = 1; kk <= 4; kk++)
                            {
                                // With AsawerNumber 3, a span writes 3 × 4 × 2 = 24
                                // AsawerX/AsawerY rows.
                                csv.WriteField("AsawerX"); csv.WriteField(am.AsawerX[j, k, kk]); csv.NextRecord();
                                csv.WriteField("AsawerY"); csv.WriteField(am.AsawerY[j, k, kk]); csv.NextRecord();
                            }
                        }
                    }

                    // Torsion Rebar
                    csv.WriteField("ReinforcementBarNumberD"); csv.WriteField(am.ReinforcementBarNumberD); csv.NextRecord();
                    // Columns write only the D torsion list; the list without the D suffix that
                    // the beam block writes does not appear here.
                    for (int j = 1; j <= am.ReinforcementBarNumberD; j++)
                    {
                        csv.WriteField("ReinfD"); csv.WriteField(j);
                        csv.WriteField("KindD"); csv.WriteField(am.ReinforcementKindD[j]); csv.NextRecord();
                        csv.WriteField("InGroupD"); csv.WriteField(am.ReinforcementInGroupD[j]); csv.NextRecord();
                        csv.WriteField("DiameterD"); csv.WriteField(am.ReinforcementDiameterD[j]); csv.NextRecord();
                        csv.WriteField("PointNumbersD"); csv.WriteField(am.ReinforcementPointNumbersD[j]); csv.NextRecord();

                        for (int k = 1; k <= am.ReinforcementPointNumbersD[j]; k++)
                        {
                            csv.WriteField("PointXD"); csv.WriteField(am.ReinforcementPointXRD[j, k]); csv.NextRecord();
                            csv.WriteField("PointYD"); csv.WriteField(am.ReinforcementPointYRD[j, k]); csv.NextRecord();
                            csv.WriteField("PointZD"); csv.WriteField(am.ReinforcementPointZRD[j, k]); csv.NextRecord();
                        }
                    }

                    // Stirrups
                    csv.WriteField("stirrupsNumber"); csv.WriteField(am.stirrupsNumber); csv.NextRecord();
                    // The stirrup list uses the same labels, order and per-point rows as in the
                    // beam block.
                    for (int j = 1; j <= am.stirrupsNumber; j++)
                    {
                        csv.WriteField("Stirrup"); csv.WriteField(j);
                        csv.WriteField("InSpan"); csv.WriteField(am.stirrupInSpan[j]); csv.NextRecord();
                        csv.WriteField("InGroup"); csv.WriteField(am.stirrupInGroup[j]); csv.NextRecord();
                        csv.WriteField("InGroupSub"); csv.WriteField(am.stirrupInGroupSub[j]); csv.NextRecord();
                        csv.WriteField("InNum"); csv.WriteField(am.stirrupInNum[j]); csv.NextRecord();
                        csv.WriteField("Diameter"); csv.WriteField(am.stirrupDiameter[j]); csv.NextRecord();
                        csv.WriteField("PointNumbers"); csv.WriteField(am.stirrupPointNumbers[j]); csv.NextRecord();

                        for (int k = 1; k <= am.stirrupPointNumbers[j]; k++)
                        {
                            csv.WriteField("PointXR"); csv.WriteField(am.stirrupPointXR[j, k]); csv.NextRecord();
                            csv.WriteField("PointYR"); csv.WriteField(am.stirrupPointYR[j, k]); csv.NextRecord();
                            csv.WriteField("PointZR"); csv.WriteField(am.stirrupPointZR[j, k]); csv.NextRecord();
                        }
                    }
                }
                #endregion
                #region =================  SecJoint_CSV  =========================================================================================

                csv.WriteField("=== JOINT SEC ===");
                csv.NextRecord();
                csv.WriteField("JointSECNumber");
                csv.WriteField(JointSEC.Number);
                csv.NextRecord();

                // Four names head four-field rows, with no index.
                string[] columnJointSEC = { "Frame", "X", "Y", "Z" };
                foreach (var item in columnJointSEC)
                {
                    csv.WriteField(item);
                }
                csv.NextRecord();

                // Joint SEC rows have no index field; row order gives the joint number, starting
                // at 1.
                for (int i = 1; i <= JointSEC.Number; i++)
                {
                    // Frame[i] and the XReal, YReal and ZReal arrays are read at indices 1 to
                    // JointSEC.Number.
                    csv.WriteField(JointSEC.Frame[i]);
                    csv.WriteField(JointSEC.XReal[i]);
                    csv.WriteField(JointSEC.YReal[i]);
                    csv.WriteField(JointSEC.ZReal[i]);

                    csv.NextRecord();

                }
                #endregion =================  SecJoint_CSV  =========================================================================================

                #region General seetings Settings_CSV ==============
                // General settings are last and have no count row; the file ends after these five
                // labelled values.
                csv.WriteField("=== GENERAL SETTINGS ===");
                csv.NextRecord();

                // Each setting is one label/value row read from Myglobals; the labels keep the
                // spelling MeshDictance.
                csv.WriteField("MeshDictance"); csv.WriteField(Myglobals.MeshDictance); csv.NextRecord();
                csv.WriteField("MeshDictanceF"); csv.WriteField(Myglobals.MeshDictanceF); csv.NextRecord();
                csv.WriteField("MeshTypeF"); csv.WriteField(Myglobals.MeshTypeF); csv.NextRecord();
                csv.WriteField("MeshType1F"); csv.WriteField(Myglobals.MeshType1F); csv.NextRecord();
                // This is the last record. Leaving the using blocks disposes the CsvWriter and
                // then the StreamWriter, which flushes the buffered text to the file.
                csv.WriteField("MeshType2F"); csv.WriteField(Myglobals.MeshType2F); csv.NextRecord();
                #endregion
            }
            #endregion =============== Save ===================
        }
    }
}
