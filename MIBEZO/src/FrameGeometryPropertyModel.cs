/*
 * Shows one frame's end joints, end coordinates and length as read-only rows for a property grid,
 * with labels in three languages. The only state kept is the frame index, and each value is
 * fetched from StructuralModelAnalysisBridge when it is read. Coordinate getters go through
 * EndIJoint or EndJJoint to find the joint first. Each length value is rounded to
 * Myglobals.RoundingL digits and then passed through DisplayUnits.LengthScreen. ReloadFromModel is
 * the only way to tell a bound grid to re-read, and ApplyToModel writes nothing back.
 */
using MIBEZO.Core.Model;
using System;
using System.ComponentModel;

namespace MIBEZO
{
    /// <summary>
    /// Live flat view of a frame's geometry. Reads from the model on every access
    /// so the property grid always shows the current coordinates.
    /// </summary>
    public class FrameGeometryPropertyModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Fixed at construction, so showing another frame needs a new instance.
        /// </summary>
        private readonly int frameIndex;

        public FrameGeometryPropertyModel(int frameIndex)
        {
            this.frameIndex = frameIndex;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Refreshes the grid by raising PropertyChanged for every property.</summary>
        public void ReloadFromModel()
        {
            // A null property name tells binding clients that all properties changed. The null
            // check skips raising when no handler is attached.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(null));
        }

        /// <summary>No-op: geometry is read-only.</summary>
        public void ApplyToModel()
        {
        }

        #region Geometry

        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("End I Joint", "العقدة I", "Узел I")]
        [ReadOnly(true)]
        public int EndIJoint
        {
            get { return StructuralModelAnalysisBridge.GetFrameFirstJoint(frameIndex); }
        }

        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("End I X", "X النهاية I", "X конца I")]
        [ReadOnly(true)]
        public double EndIX
        {
            // Rounding happens before unit conversion, so RoundingL applies to the model's own
            // units. For example, with RoundingL of 3, a raw 1.23456 becomes 1.235 and is then
            // converted.
            get { return DisplayUnits.LengthScreen(Math.Round(StructuralModelAnalysisBridge.GetX(EndIJoint), Myglobals.RoundingL)); }
        }

        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("End I Y", "Y النهاية I", "Y конца I")]
        [ReadOnly(true)]
        public double EndIY
        {
            get { return DisplayUnits.LengthScreen(Math.Round(StructuralModelAnalysisBridge.GetY(EndIJoint), Myglobals.RoundingL)); }
        }

        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("End I Z", "Z النهاية I", "Z конца I")]
        [ReadOnly(true)]
        public double EndIZ
        {
            get { return DisplayUnits.LengthScreen(Math.Round(StructuralModelAnalysisBridge.GetZ(EndIJoint), Myglobals.RoundingL)); }
        }

        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("End J Joint", "العقدة J", "Узел J")]
        [ReadOnly(true)]
        public int EndJJoint
        {
            // Mirrors EndIJoint for the second joint, and feeds the End J coordinate getters.
            get { return StructuralModelAnalysisBridge.GetFrameSecondJoint(frameIndex); }
        }

        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("End J X", "X النهاية J", "X конца J")]
        [ReadOnly(true)]
        public double EndJX
        {
            get { return DisplayUnits.LengthScreen(Math.Round(StructuralModelAnalysisBridge.GetX(EndJJoint), Myglobals.RoundingL)); }
        }

        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("End J Y", "Y النهاية J", "Y конца J")]
        [ReadOnly(true)]
        public double EndJY
        {
            get { return DisplayUnits.LengthScreen(Math.Round(StructuralModelAnalysisBridge.GetY(EndJJoint), Myglobals.RoundingL)); }
        }

        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("End J Z", "Z النهاية J", "Z конца J")]
        [ReadOnly(true)]
        public double EndJZ
        {
            get { return DisplayUnits.LengthScreen(Math.Round(StructuralModelAnalysisBridge.GetZ(EndJJoint), Myglobals.RoundingL)); }
        }

        [LangCategory("Geometry", "هندسية", "Геометрия")]
        [LangDisplayName("Length", "الطول", "Длина")]
        [ReadOnly(true)]
        public double Length
        {
            // The length comes from the bridge directly rather than being computed from the two
            // joints' coordinates. It is rounded and converted the same way as the coordinates.
            get { return DisplayUnits.LengthScreen(Math.Round(StructuralModelAnalysisBridge.GetFrameLength(frameIndex), Myglobals.RoundingL)); }
        }

        #endregion
    }
}
