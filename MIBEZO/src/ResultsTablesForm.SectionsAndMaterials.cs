/*
 * Fills the form's single MSFlex1 grid with one model-summary table at a time: slab shell
 * sections, wall sections, footings, all materials, steel materials, concrete materials, a short
 * frame-section list, or the full frame-section property table. Each method rebuilds the grid the
 * same way: it sets the column count, disables sorting, clears old rows, sets every column to 80
 * pixels wide and writes headers. It then walks its model store from index 1 up to that store's
 * Number and adds one row per item. Store lookups go through the TryGet helpers, so a missing
 * entry becomes an empty string or 0.0 in the cell. Since every method clears and reshapes the
 * same grid, only the most recently called table is visible.
 */
using MIBEZO.Classes;
using System;
using System.Windows;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// Host for the model-summary tables (Shell Sections, Material Properties,
    /// Frame Sections), all shown in the MSFlex1 grid.
    /// </summary>
    public partial class ResultsTablesForm : Form
    {
	    //==========================================================
	    // Show table for shells sections.
	    //==========================================================
	    private void Shell_Sections_Slab()
	    {
		    // Set to 1 when any slab is ribbed (ProType 3) or waffle (ProType 4). That choice
		    // fixes the column layout before any row is added, so it must be worked out in a
		    // separate first pass.
		    int Ribbed = 0;
		    for (int i = 1; i <= Slab.Number; i++)
		    {
                 StructuralSlab __slabShell5;
                 // Stops at the first ribbed or waffle slab, because one match is enough to need
                 // the wide layout. Slabs whose lookup fails are skipped.
                 if (MIBEZO.Core.Model.SlabStoreAccess.TryGetSlab(i, out __slabShell5) && __slabShell5 != null && (__slabShell5.ProType == 3 || __slabShell5.ProType == 4))
			    {
				    Ribbed = 1 ;
				    break;
			    }
		    }

		    //dgvShellSlabs
            MSFlex1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.RowHeaderSelect;
            // A plain layout has six columns, ending with the one-way flag. The ribbed layout has
            // eleven columns, adding depth, rib widths and rib spacings before the flag.
            if (Ribbed == 0) MSFlex1.ColumnCount = 6;
            if (Ribbed == 1) MSFlex1.ColumnCount = 11;
            foreach (DataGridViewColumn column in MSFlex1.Columns)
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
            // Runs after ColumnCount is set and before any rows are added, so rows from whichever
            // table was shown before are removed.
            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
                MSFlex1.Columns[i].Width = 80;

            // The first five headers are the same in both layouts. Only columns 5 and later depend
            // on Ribbed.
            MSFlex1.Columns[0].HeaderText = "Name";
            MSFlex1.Columns[1].HeaderText = "Material";
            MSFlex1.Columns[2].HeaderText = "Slab Type";
            MSFlex1.Columns[3].HeaderText = "Element Type";
            MSFlex1.Columns[4].HeaderText = "Slab Thickness" + Environment.NewLine + "m";
		    if (Ribbed == 0)
		    {
                MSFlex1.Columns[5].HeaderText = "One-Way load Distribution?";
		    }
		    if (Ribbed == 1)
		    {
                MSFlex1.Columns[5].HeaderText = "Total Depth" + Environment.NewLine + "m";
                MSFlex1.Columns[6].HeaderText = "Top Width" + Environment.NewLine + "m";
                MSFlex1.Columns[7].HeaderText = "Bottom Width" + Environment.NewLine + "m";
                MSFlex1.Columns[8].HeaderText = "Rip Spacing 1-axis" + Environment.NewLine + "m";
                MSFlex1.Columns[9].HeaderText = "Rip Spacing 2-axis" + Environment.NewLine + "m";
                MSFlex1.Columns[10].HeaderText = "One-Way load Distribution?";
		    }

		    // These labels are declared outside the loop, but a row is added only when MType is
		    // 1–3 and ProType is 1–4. Both labels are therefore reassigned for the same slab
		    // before any row uses them.
		    string Mat = "";
		    string MType = "";
		    string ProType = "";
		    string Oneway = "";
		    // Second pass, one row per slab. It uses the same 1-based indices as the detection
		    // pass, so any ProType 3 or 4 row here can only appear when Ribbed is 1 and the grid
		    // has eleven columns.
		    for (int i1 = 1; i1<= Slab.Number; i1++)
		    {
                 StructuralSlab __slabShell6;
                 // Indices whose lookup fails, or that return null, produce no row, so grid rows
                 // need not line up with slab numbers.
                 if (!(MIBEZO.Core.Model.SlabStoreAccess.TryGetSlab(i1, out __slabShell6) && __slabShell6 != null)) continue;
                 StructuralMaterial __matShell5;
                 // An empty material cell means the slab's MaterialIndex did not resolve to a
                 // material.
                 Mat = MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(__slabShell6.MaterialIndex, out __matShell5) && __matShell5 != null ? __matShell5.Name : string.Empty;

			    // can we identify each shell by its member type?  ie thick shell for slab, thin shell or membrane for walls
			    if (__slabShell6.MType == 1) MType = "Shell Thin";
			    if (__slabShell6.MType == 2) MType = "Shell Thick";
			    if (__slabShell6.MType == 3) MType = "Membrane";
			    if (__slabShell6.MType == 4) MType = "Layered";

			    if (__slabShell6.ProType == 1) ProType = "Uniform";
			    if (__slabShell6.ProType == 2) ProType = "Drop";
			    if (__slabShell6.ProType == 3) ProType = "Ribbed";
			    if (__slabShell6.ProType == 4) ProType = "Waffle";

			    // Reset on each slab, so only OneWay == 1 shows "Yes". Any other value, 0
			    // included, shows "No".
			    Oneway = "No";
			    if (__slabShell6.OneWay == 1) Oneway = "Yes";

			    // Thin and thick shells never fill the one-way column. Layered slabs (MType 4)
			    // match neither this branch nor the membrane branch below, so they get no row at
			    // all.
			    if (__slabShell6.MType == 1 || __slabShell6.MType == 2)
			    {
				    if (__slabShell6.ProType == 1 || __slabShell6.ProType == 2)
				    {
					    // Uniform and drop slabs show only Thickness. The five values fill the
					    // leading cells, and the remaining cells in either layout stay blank.
					    MSFlex1.Rows.Add(new object[] {__slabShell6.Name,Mat,ProType,MType, System.Math.Round(__slabShell6.Thickness,3)});
				    }

				    if (__slabShell6.ProType == 3)
				    {
					    // Ribbed slabs take the thickness cell from SlabThickness instead of
					    // Thickness. They have a single rib spacing, so the 2-axis cell is left
					    // empty. For example, SlabThickness 0.0754 displays as 0.075.
					    MSFlex1.Rows.Add(new object[] {__slabShell6.Name,Mat,ProType,MType,System.Math.Round(__slabShell6.SlabThickness,3),System.Math.Round(__slabShell6.OverallDepth,3),System.Math.Round(__slabShell6.StemWidthatTop,3),System.Math.Round(__slabShell6.StemWidthatBottom,3),System.Math.Round(__slabShell6.RibSpacing1,3),"",""});
				    }
				    if (__slabShell6.ProType == 4)
				    {
					    // Waffle slabs fill both rib spacings. The one-way cell is blank because
					    // this is the shell branch.
					    MSFlex1.Rows.Add(new object[] {__slabShell6.Name,Mat,ProType,MType,System.Math.Round(__slabShell6.SlabThickness,3),System.Math.Round(__slabShell6.OverallDepth,3),System.Math.Round(__slabShell6.StemWidthatTop,3),System.Math.Round(__slabShell6.StemWidthatBottom,3),System.Math.Round(__slabShell6.RibSpacing1,3),System.Math.Round(__slabShell6.RibSpacing2,3),""});
				    }
			    }

			    // Membrane slabs are the only ones whose rows carry the one-way flag.
			    if (__slabShell6.MType == 3)
			    {
				    if (__slabShell6.ProType == 1 || __slabShell6.ProType == 2)
				    {
					    // In the eleven-column layout, five blank strings push the flag into the
					    // last column. In the six-column layout, the flag goes straight after
					    // thickness.
					    if (Ribbed == 1) MSFlex1.Rows.Add(new object[] {__slabShell6.Name,Mat,ProType,MType,System.Math.Round(__slabShell6.Thickness,3),"","","","","",Oneway});
					    if (Ribbed == 0) MSFlex1.Rows.Add(new object[] {__slabShell6.Name,Mat,ProType,MType,System.Math.Round(__slabShell6.Thickness,3),Oneway});
				    }

				    if (__slabShell6.ProType == 3)
				    {
					    // Same as the shell ribbed row, except the last cell holds the one-way
					    // flag instead of a blank.
					    MSFlex1.Rows.Add(new object[] {__slabShell6.Name,Mat,ProType,MType,System.Math.Round(__slabShell6.SlabThickness,3),System.Math.Round(__slabShell6.OverallDepth,3),System.Math.Round(__slabShell6.StemWidthatTop,3),System.Math.Round(__slabShell6.StemWidthatBottom,3),System.Math.Round(__slabShell6.RibSpacing1,3),"",Oneway});
				    }
				    if (__slabShell6.ProType == 4)
				    {
					    // Waffle membrane row: both rib spacings are filled and the flag sits in
					    // column 10.
					    MSFlex1.Rows.Add(new object[] {__slabShell6.Name,Mat,ProType,MType,System.Math.Round(__slabShell6.SlabThickness,3),System.Math.Round(__slabShell6.OverallDepth,3),System.Math.Round(__slabShell6.StemWidthatTop,3),System.Math.Round(__slabShell6.StemWidthatBottom,3),System.Math.Round(__slabShell6.RibSpacing1,3),System.Math.Round(__slabShell6.RibSpacing2,3),Oneway});
				    }
			    }
		    }
	    }

	    //==========================================================
	    // Show table for Wall sections.
	    //==========================================================
	    private void Shell_Sections_Wall()
	    {
		    //dgvShellWalls
            MSFlex1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.RowHeaderSelect;
            // The wall table has a fixed four-column layout. Unlike the slab table, it puts
            // Element Type before Material.
            MSFlex1.ColumnCount=4;
            foreach (DataGridViewColumn column in MSFlex1.Columns)
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
                MSFlex1.Columns[i].Width = 80;

            MSFlex1.Columns[0].HeaderText = "Name";
            MSFlex1.Columns[1].HeaderText = "Element Type";
            MSFlex1.Columns[2].HeaderText = "Material";
            MSFlex1.Columns[3].HeaderText = "Total Thickness" + Environment.NewLine + "m";

		    string Mat = "";
		    string MType = "";

		    // Adds one row per wall index from 1 to Wall.Number, skipping any index whose lookup
		    // fails.
		    for (int i1 = 1; i1<= Wall.Number; i1++)
		    {
                 // A failed TryGetWall yields null here, so the next line can skip the index with
                 // a single check.
                 StructuralWall __wallShell = MIBEZO.Core.Model.WallStoreAccess.TryGetWall(i1, out __wallShell) ? __wallShell : null;
                 if (__wallShell == null) continue;
                 StructuralMaterial __wMatShell;
                 // If the wall's MaterialIndex does not resolve, the Material cell is empty.
                 Mat = MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(__wallShell.MaterialIndex, out __wMatShell) && __wMatShell != null ? __wMatShell.Name : string.Empty;

			    // can we identify each shell by its member type?  ie thick shell for slab, thin shell or membrane for walls
			    if (__wallShell.MType == 1) {MType = "Shell Thin";}
			    if (__wallShell.MType == 2) {MType = "Shell Thick";}
			    if (__wallShell.MType == 3) {MType = "Membrane";}
			    if (__wallShell.MType == 4) {MType = "Layered";}

			    // Thickness is rounded to three decimals, as in the slab table.
			    MSFlex1.Rows.Add(new object[] {__wallShell.Name,MType,Mat,System.Math.Round(__wallShell.Thickness,3)});
		    }
	    }

	    //==========================================================
	    // Show table for footing sections
	    //==========================================================

	    private void Shell_Sections_Footing()
	    {
		    // Builds two name lists, one for concrete and one for steel. Each is sized
		    // Material.Number + 1 and filled from index 1, so slot 0 and any unused tail slots
		    // stay null.
		    string[] Concretemat = new string[Material.Number + 1];
		    string[] SteelMat = new string[Material.Number + 1];
		    // These counters give each material its position within its own type, not its global
		    // material index.
		    int Con = 0;
		    int Steel = 0;

            // Example: materials 1 = steel, 2 = concrete, 3 = concrete give Concretemat[1] =
            // material 2's name, Concretemat[2] = material 3's name and SteelMat[1] = material 1's
            // name.
            for (int i = 1; i <= Material.Number; i++)
            {
                // MType 1 is treated as concrete. Materials with an MType other than 0 or 1 go
                // into neither list.
                if (MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(i).MType == 1) { Con = Con + 1; StructuralMaterial __cb; Concretemat[Con] = MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out __cb) && __cb != null ? __cb.Name : string.Empty; }
                // MType 0 is treated as steel, and the material is appended to the steel name
                // list.
                if (MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(i).MType == 0) { Steel = Steel + 1; StructuralMaterial __sb; SteelMat[Steel] = MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out __sb) && __sb != null ? __sb.Name : string.Empty; }
            }

		    //dgvFootings
            MSFlex1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.RowHeaderSelect;
            // The footing table has eight columns: names of the concrete material, reinforcement
            // material and soil, followed by base level and plan dimensions.
            MSFlex1.ColumnCount=8;
            foreach (DataGridViewColumn column in MSFlex1.Columns)
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
                MSFlex1.Columns[i].Width = 80;

            MSFlex1.Columns[0].HeaderText = "Name";
            MSFlex1.Columns[1].HeaderText = "Material";
            MSFlex1.Columns[2].HeaderText = "Reiforcement Material";
            MSFlex1.Columns[3].HeaderText = "Soil";
            MSFlex1.Columns[4].HeaderText = "Base Level";
            MSFlex1.Columns[5].HeaderText = "Length" + Environment.NewLine + "m";
            MSFlex1.Columns[6].HeaderText = "Width" + Environment.NewLine + "m";
            MSFlex1.Columns[7].HeaderText = "Thickness" + Environment.NewLine + "m";

		    // Footing indices whose lookup fails are skipped, so grid rows need not match footing
		    // numbers.
		    for (int i1 = 1; i1<= Footing.Number; i1++)
		    {
                 StructuralFooting __fShell = MIBEZO.Core.Model.FootingStoreAccess.TryGetFooting(i1, out __fShell) ? __fShell : null;
                 if (__fShell == null) continue;
                 string soilName = string.Empty;
                 StructuralSoil __soil;
                 // An unresolved SoilIndex leaves the Soil cell empty, not null.
                 if (MIBEZO.Core.Model.SoilStoreAccess.TryGetSoil(__fShell.SoilIndex, out __soil) && __soil != null) soilName = __soil.Name;
                 // MaterialIndex and Material2Index are read as positions in the per-type lists
                 // built above. With the example above, MaterialIndex 2 shows material 3's name,
                 // and an index of 0 shows an empty cell. Both indices must lie in
                 // 0..Material.Number to stay inside the arrays. Unlike the other tables, the
                 // level and dimensions are shown unrounded.
                 MSFlex1.Rows.Add(new object[] {__fShell.Name,Concretemat[__fShell.MaterialIndex],SteelMat[__fShell.Material2Index],soilName,__fShell.BaseLevel,__fShell.Length,__fShell.Width,__fShell.Thickness});
		    }
	    }

		    //==========================================
		    // show material properties
		    //==========================================

		    private void Material_Properties_Summary()
		    {
			    //dgvShowMaterials
                MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
                // The all-materials table has six columns: name, type, E, Poisson's ratio, unit
                // weight, and a text column describing the design strengths.
                MSFlex1.ColumnCount=6;
                foreach (DataGridViewColumn column in MSFlex1.Columns)
                    column.SortMode = DataGridViewColumnSortMode.NotSortable;
                MSFlex1.Rows.Clear();
                for (int i = 0; i < MSFlex1.ColumnCount; i++)
                    MSFlex1.Columns[i].Width = 80;

                MSFlex1.Columns[0].HeaderText = "Name" ;
                MSFlex1.Columns[1].HeaderText = "Type";
                // DisplayUnits.Head receives the title, the quantity kind and "MPa" as its default
                // unit. The cells below pass the same quantity kinds to RoundLegacy, so headers
                // and values use matching units.
                MSFlex1.Columns[2].HeaderText = DisplayUnits.Head("E", DisplayQty.Stress, "MPa");
                MSFlex1.Columns[3].HeaderText = "v";
                MSFlex1.Columns[4].HeaderText = DisplayUnits.Head("Unit Weight", DisplayQty.WeightPerVolume, "kN/m³");
                MSFlex1.Columns[5].HeaderText = "Design Strengths";

			    string MatType2 = "";
                string MatStrength = "";

			    // Adds one row for every material index from 1 to Material.Number, whether or not
			    // its type is steel or concrete.
			    for (int i = 1; i <= Material.Number; i++)
			    {
                    // Steel rows describe their strength as yield and ultimate stress, each
                    // rounded to two digits through the Stress quantity.
                    if (MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(i).MType == 0) // steel material
                        {
                        MatType2 = "Steel";
                        // The unit label is "MPa" when the stress display is at its factory
                        // setting. Otherwise it uses DisplayUnits.Label, so the strength text
                        // matches the unit shown in the E column header.
                        string Us3 = DisplayUnits.IsFactory(DisplayQty.Stress) ? "MPa" : DisplayUnits.Label(DisplayQty.Stress);
                        StructuralMaterial __ms, __mu;
                        MatStrength = "Fy= " + DisplayUnits.RoundLegacy(DisplayQty.Stress, MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out __ms) && __ms != null ? __ms.MinYeildFy : 0.0, 2).ToString() + " " + Us3 + ", Fu= " + DisplayUnits.RoundLegacy(DisplayQty.Stress, MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out __mu) && __mu != null ? __mu.UltimateStress : 0.0, 2).ToString() + " " + Us3;
				    }
				    if (MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(i).MType ==1) //concrete material
				    {
					    MatType2 = "Concrete";
                        StructuralMaterial __mc;
                        // Concrete rows describe their strength with fc alone.
                        MatStrength = "Fc= " + DisplayUnits.RoundLegacy(DisplayQty.Stress, MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out __mc) && __mc != null ? __mc.fc : 0.0, 2).ToString() + " " + (DisplayUnits.IsFactory(DisplayQty.Stress) ? "MPa" : DisplayUnits.Label(DisplayQty.Stress));
				    }

                    StructuralMaterial __mz, __m3, __m4, __m5;
                    // Each cell does its own TryGetMaterial, and a failed lookup gives an empty
                    // name or 0.0. Poisson's ratio is unitless, so it is rounded with Math.Round
                    // instead of going through DisplayUnits. E uses two digits, while v and unit
                    // weight use three.
                    MSFlex1.Rows.Add(new object[] {MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out __mz) && __mz != null ? __mz.Name : string.Empty,MatType2,DisplayUnits.RoundLegacy(DisplayQty.Stress, MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out __m3) && __m3 != null ? __m3.Elastisity : 0.0, 2),System.Math.Round(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out __m4) && __m4 != null ? __m4.PoissonRatio : 0.0,3),DisplayUnits.RoundLegacy(DisplayQty.WeightPerVolume, MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out __m5) && __m5 != null ? __m5.WperV : 0.0, 3),MatStrength});
			    }
		    }
		    //==========================================
		    // show steel material properties
            //==========================================
		    private void Material_Properties_Steel()
		    {
			    //dgvShowMaterials
                MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
                // Nine columns, holding only the properties relevant to steel.
                MSFlex1.ColumnCount=9;
                foreach (DataGridViewColumn column in MSFlex1.Columns)
                    column.SortMode = DataGridViewColumnSortMode.NotSortable;
                MSFlex1.Rows.Clear();
                for (int i = 0; i < MSFlex1.ColumnCount; i++)
                    MSFlex1.Columns[i].Width = 80;

                MSFlex1.Columns[0].HeaderText = "Name" ;
                MSFlex1.Columns[1].HeaderText = DisplayUnits.Head("E", DisplayQty.Stress, "MPa");
                MSFlex1.Columns[2].HeaderText = "v";
                MSFlex1.Columns[3].HeaderText = DisplayUnits.Head("a", DisplayQty.ThermalCoeff, "1/C");
                MSFlex1.Columns[4].HeaderText = DisplayUnits.Head("G", DisplayQty.Stress, "MPa");
                MSFlex1.Columns[5].HeaderText = DisplayUnits.Head("Unit Weight", DisplayQty.WeightPerVolume, "kN/m³");
                MSFlex1.Columns[6].HeaderText = DisplayUnits.Head("Unit Mass", DisplayQty.MassPerVolume, "kg/m³");
                MSFlex1.Columns[7].HeaderText = DisplayUnits.Head("Fy", DisplayQty.Stress, "MPa");
                MSFlex1.Columns[8].HeaderText = DisplayUnits.Head("Fu", DisplayQty.Stress, "MPa");

			    // Scans all materials but keeps only MType 0 entries. Rows are numbered by
			    // position in the grid, not by material index.
			    for (int i = 1; i <= Material.Number; i++)
			    {
                    if (MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(i).MType == 0) // steel material
                    {
                        StructuralMaterial __a, __b, __c, __d, __e, __f, __g, __h, __j;
                        // Rounding digits are 2 for E, Fy and Fu, 3 for v, G, unit weight and unit
                        // mass, and 6 for the thermal coefficient, which is small in magnitude.
                        // Each value is converted through its own DisplayQty before rounding.
                        MSFlex1.Rows.Add(new object[] {MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out __a) && __a != null ? __a.Name : string.Empty,DisplayUnits.RoundLegacy(DisplayQty.Stress, MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out __b) && __b != null ? __b.Elastisity : 0.0, 2),System.Math.Round(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out __c) && __c != null ? __c.PoissonRatio : 0.0,3),DisplayUnits.RoundLegacy(DisplayQty.ThermalCoeff, MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out __d) && __d != null ? __d.ThermalExpansion : 0.0, 6),DisplayUnits.RoundLegacy(DisplayQty.Stress, MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out __e) && __e != null ? __e.ShearModulus : 0.0, 3),DisplayUnits.RoundLegacy(DisplayQty.WeightPerVolume, MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out __f) && __f != null ? __f.WperV : 0.0, 3),DisplayUnits.RoundLegacy(DisplayQty.MassPerVolume, MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out __g) && __g != null ? __g.MassPerVolume : 0.0, 3),DisplayUnits.RoundLegacy(DisplayQty.Stress, MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out __h) && __h != null ? __h.MinYeildFy : 0.0, 2),DisplayUnits.RoundLegacy(DisplayQty.Stress, MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out __j) && __j != null ? __j.UltimateStress : 0.0, 2)});
				    }
			    }
		    }
		    //==========================================
		    // show concrete material properties
            //==========================================

		    private void Material_Properties_Concrete()
		    {
			    //dgvShowMaterials
                MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
                // Eight columns, the same as the steel table except that a single Fc column
                // replaces Fy and Fu.
                MSFlex1.ColumnCount=8;
                foreach (DataGridViewColumn column in MSFlex1.Columns)
                    column.SortMode = DataGridViewColumnSortMode.NotSortable;
                MSFlex1.Rows.Clear();
                for (int i = 0; i < MSFlex1.ColumnCount; i++)
                    MSFlex1.Columns[i].Width = 80;

                MSFlex1.Columns[0].HeaderText = "Name" ;
                MSFlex1.Columns[1].HeaderText = DisplayUnits.Head("E", DisplayQty.Stress, "MPa");
                MSFlex1.Columns[2].HeaderText = "v";
                MSFlex1.Columns[3].HeaderText = DisplayUnits.Head("a", DisplayQty.ThermalCoeff, "1/C");
                MSFlex1.Columns[4].HeaderText = DisplayUnits.Head("G", DisplayQty.Stress, "MPa");
                MSFlex1.Columns[5].HeaderText = DisplayUnits.Head("Unit Weight", DisplayQty.WeightPerVolume, "kN/m³");
                MSFlex1.Columns[6].HeaderText = DisplayUnits.Head("Unit Mass", DisplayQty.MassPerVolume, "kg/m³");
                MSFlex1.Columns[7].HeaderText = DisplayUnits.Head("Fc", DisplayQty.Stress, "MPa");

			    for (int i = 1; i <= Material.Number; i++)
			    {
                    // Keeps only MType 1 materials, the same test the footing lists use for
                    // concrete.
                    if (MIBEZO.Core.Model.MaterialStoreAccess.EnsureMaterial(i).MType == 1) // concrete material
                    {
                        StructuralMaterial __a, __b, __c, __d, __e, __f, __g, __h;
                        // Uses the same digit counts as the steel table, and fc is rounded to two
                        // digits like the other stresses.
                        MSFlex1.Rows.Add(new object[] {MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out __a) && __a != null ? __a.Name : string.Empty,DisplayUnits.RoundLegacy(DisplayQty.Stress, MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out __b) && __b != null ? __b.Elastisity : 0.0, 2),System.Math.Round(MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out __c) && __c != null ? __c.PoissonRatio : 0.0,3),DisplayUnits.RoundLegacy(DisplayQty.ThermalCoeff, MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out __d) && __d != null ? __d.ThermalExpansion : 0.0, 6),DisplayUnits.RoundLegacy(DisplayQty.Stress, MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out __e) && __e != null ? __e.ShearModulus : 0.0, 3),DisplayUnits.RoundLegacy(DisplayQty.WeightPerVolume, MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out __f) && __f != null ? __f.WperV : 0.0, 3),DisplayUnits.RoundLegacy(DisplayQty.MassPerVolume, MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out __g) && __g != null ? __g.MassPerVolume : 0.0, 3),DisplayUnits.RoundLegacy(DisplayQty.Stress, MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out __h) && __h != null ? __h.fc : 0.0, 2)});
				    }
			    }
		    }


		    //==========================================================
		    // Show table for frame sections.
		    //==========================================================

        /// <summary>
		    /// Show frame section summary table.
            /// </summary>
            private void Frame_Sections_Summary()
		    {
			    //dgvFrameSectionData
                MSFlex1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.RowHeaderSelect;
                // The short section list has three columns: section label, material name and shape
                // description.
                MSFlex1.ColumnCount=3;
                foreach (DataGridViewColumn column in MSFlex1.Columns)
                    column.SortMode = DataGridViewColumnSortMode.NotSortable;
                MSFlex1.Rows.Clear();
                for (int i = 0; i < MSFlex1.ColumnCount; i++)
                    MSFlex1.Columns[i].Width = 80;

                MSFlex1.Columns[0].HeaderText = "Name";
                MSFlex1.Columns[1].HeaderText = "Mterial";
                MSFlex1.Columns[2].HeaderText = "Shape";

			    string Sh = "";
			    // Adds one row per section index from 1 to Section.Number. Unlike the other store
			    // loops, it does not skip an index whose lookup fails.
			    for (int i = 1; i <= Section.Number; i++)
			    {
				    // help understand which type of shape is for each section
				    if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Designation == "R") {Sh = "Rectangular";}
				    if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Designation == "T"){Sh = "Tee Section";}
				    if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Designation == "L"){Sh = "L Section";}
				    // Both "W" and "I" designations are shown as the same "I" shape.
				    if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Designation == "W" || MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Designation == "I") {Sh = "I";}
				    if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Designation == "CR") {Sh = "Circle";}
				    if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Designation == "C") {Sh = "Channel";}
				    if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Designation == "B") {Sh = "Box";}
				    if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Designation == "P") {Sh = "Pipe";}
				    if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Designation == "2L") {Sh = "Double L Section";}
				    if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Designation == "2C") {Sh = "Double Channel";}

                    StructuralSection _fs1, _fs2;
                    StructuralMaterial _fsMat;
                    // The material is found through the section's Material index. If the section
                    // lookup fails, index 0 is passed to TryGetMaterial, and a failed material
                    // lookup leaves the cell empty.
                    MSFlex1.Rows.Add(new object[] {MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out _fs1) && _fs1 != null ? _fs1.Label : string.Empty,MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out _fs2) && _fs2 != null ? _fs2.Material : 0, out _fsMat) && _fsMat != null ? _fsMat.Name : string.Empty,Sh});
			    }
		    }

		    //==========================================================
		    // Show frame section table.
		    //==========================================================
		    private void Frame_Sections()
		    {
			    //dgvFrameSectionData
                MSFlex1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.RowHeaderSelect;
                // Twenty-one columns: three identifying columns followed by eighteen geometric
                // properties.
                MSFlex1.ColumnCount=21;
                foreach (DataGridViewColumn column in MSFlex1.Columns)
                    column.SortMode = DataGridViewColumnSortMode.NotSortable;
                MSFlex1.Rows.Clear();
                for (int i = 0; i < MSFlex1.ColumnCount; i++)
                    MSFlex1.Columns[i].Width = 80;

			    string Sh = "";
                MSFlex1.Columns[0].HeaderText = "Name";
                MSFlex1.Columns[1].HeaderText = "Mterial";
                MSFlex1.Columns[2].HeaderText = "Shape";
                // Depth and width are shown in metres with no conversion. Every property column
                // after them has a scale factor applied in the row below.
                MSFlex1.Columns[3].HeaderText = "Dipth" + System.Environment.NewLine + "m";
                MSFlex1.Columns[4].HeaderText = "Width" + System.Environment.NewLine + "m";
                // The headers state the displayed units. The factors in the row assume stored
                // values in metres: 10^4 for cm², 10^8 for cm⁴, 10^6 for cm³ and 10^3 for mm.
                MSFlex1.Columns[5].HeaderText = "Area" + System.Environment.NewLine + "cm²";
                MSFlex1.Columns[6].HeaderText = "AS2" + System.Environment.NewLine + "cm²";
                MSFlex1.Columns[7].HeaderText = "AS3" + System.Environment.NewLine + "cm²";
                MSFlex1.Columns[8].HeaderText = "J" + System.Environment.NewLine + "cm4";
                MSFlex1.Columns[9].HeaderText = "I22" + System.Environment.NewLine + "cm4";
                MSFlex1.Columns[10].HeaderText = "I33" + System.Environment.NewLine + "cm4";
                MSFlex1.Columns[11].HeaderText = "S22POS" + System.Environment.NewLine + "cm³";
                MSFlex1.Columns[12].HeaderText = "S22NEG" + System.Environment.NewLine + "cm³";
                MSFlex1.Columns[13].HeaderText = "S33POS" + System.Environment.NewLine + "cm³";
                MSFlex1.Columns[14].HeaderText = "S33NEG" + System.Environment.NewLine + "cm³";
                MSFlex1.Columns[15].HeaderText = "Z22" + System.Environment.NewLine + "cm³";
                MSFlex1.Columns[16].HeaderText = "Z33" + System.Environment.NewLine + "cm³";
                MSFlex1.Columns[17].HeaderText = "R22" + System.Environment.NewLine + "mm";
                MSFlex1.Columns[18].HeaderText = "R33" + System.Environment.NewLine + "mm";
                MSFlex1.Columns[19].HeaderText = "X" + System.Environment.NewLine + "mm";
                MSFlex1.Columns[20].HeaderText = "Y" + System.Environment.NewLine + "mm";

                // Uses the same designation-to-shape mapping as the summary list, so both tables
                // show the same shape text for a given section.
                for (int i = 1; i <= Section.Number; i++)
			    {
				    //same as above but as table
				    if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Designation == "R") {Sh = "Rectangular";}
				    if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Designation == "T"){Sh = "Tee Section";}
				    if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Designation == "L"){Sh = "L Section";}
				    if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Designation == "W" || MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Designation == "I") {Sh = "I";}
				    if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Designation == "CR") {Sh = "Circle";}
				    if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Designation == "C") {Sh = "Channel";}
				    if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Designation == "B") {Sh = "Box";}
				    if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Designation == "P") {Sh = "Pipe";}
				    if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Designation == "2L") {Sh = "Double L Section";}
				    if (MIBEZO.Core.Model.SectionStoreAccess.EnsureSection(i).Designation == "2C") {Sh = "Double Channel";}

                    StructuralSection _fs1, _fs2, _fsA, _fsAS2, _fsAS3, _fsJ, _fsI22, _fsI33, _fsS22P, _fsS22N, _fsS33P, _fsS33N, _fsZ22, _fsZ33, _fsR22, _fsR33, _fsX, _fsY;
                    StructuralMaterial _fsMat;
                    // Every value is rounded to two decimals after scaling. For example, A =
                    // 0.0025 becomes 25 cm², I33 = 8.5e-5 becomes 8500 cm⁴, S33POS = 4.2e-4
                    // becomes 420 cm³ and R22 = 0.0412 becomes 41.2 mm. D and B are rounded
                    // without scaling. A failed lookup for any cell shows 0.
                    MSFlex1.Rows.Add(new object[] {MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out _fs1) && _fs1 != null ? _fs1.Label : string.Empty,MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out _fs2) && _fs2 != null ? _fs2.Material : 0, out _fsMat) && _fsMat != null ? _fsMat.Name : string.Empty,Sh,System.Math.Round(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out StructuralSection _d) && _d != null ? _d.D : 0.0,2),System.Math.Round(MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out StructuralSection _b) && _b != null ? _b.B : 0.0,2),System.Math.Round((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out _fsA) && _fsA != null ? _fsA.A : 0.0) * 10000,2),System.Math.Round((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out _fsAS2) && _fsAS2 != null ? _fsAS2.AS2 : 0.0) * 10000,2),System.Math.Round((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out _fsAS3) && _fsAS3 != null ? _fsAS3.AS3 : 0.0) * 10000,2),System.Math.Round((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out _fsJ) && _fsJ != null ? _fsJ.J : 0.0) * 1e+08,2),System.Math.Round((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out _fsI22) && _fsI22 != null ? _fsI22.I22 : 0.0) * 1e+08,2),System.Math.Round((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out _fsI33) && _fsI33 != null ? _fsI33.I33 : 0.0) * 1e+08,2),System.Math.Round((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out _fsS22P) && _fsS22P != null ? _fsS22P.S22POS : 0.0) * 1000000.0,2),System.Math.Round((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out _fsS22N) && _fsS22N != null ? _fsS22N.S22NEG : 0.0) * 1000000.0,2),System.Math.Round((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out _fsS33P) && _fsS33P != null ? _fsS33P.S33POS : 0.0) * 1000000.0,2),System.Math.Round((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out _fsS33N) && _fsS33N != null ? _fsS33N.S33NEG : 0.0) * 1000000.0,2),System.Math.Round((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out _fsZ22) && _fsZ22 != null ? _fsZ22.Z22 : 0.0) * 1000000.0,2),System.Math.Round((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out _fsZ33) && _fsZ33 != null ? _fsZ33.Z33 : 0.0) * 1000000.0,2),System.Math.Round((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out _fsR22) && _fsR22 != null ? _fsR22.R22 : 0.0) * 1000,2),System.Math.Round((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out _fsR33) && _fsR33 != null ? _fsR33.R33 : 0.0) * 1000,2),System.Math.Round((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out _fsX) && _fsX != null ? _fsX.X : 0.0) * 1000,2),System.Math.Round((MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(i, out _fsY) && _fsY != null ? _fsY.Y : 0.0) * 1000,2)});
			    }
            }
    }
}
