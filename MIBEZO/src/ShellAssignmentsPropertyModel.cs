/*
 * Presents the assignments of one shell, chosen by index, as an editable object for a property
 * grid. The constructor calls ReloadFromModel, which copies section, rotation, spring, meshing,
 * edge, pier and modifier values from StructuralModelAnalysisBridge and the name stores into
 * private fields, turning indices into names and pulling out-of-range values back into range.
 * Property setters only change those fields and raise PropertyChanged, and nothing reaches the
 * model until ApplyToModel writes the fields back, commits the shell and, for floors, walls and
 * footings, rebuilds the shell meshes. The ICustomTypeDescriptor members pass every property list
 * through IsPropertyVisible, so the rows shown depend on the shell type and on the current meshing
 * choices.
 */
using System;
using System.ComponentModel;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public class ShellAssignmentsPropertyModel : INotifyPropertyChanged, ICustomTypeDescriptor
    {
        /// <summary>
        /// Shell index passed to every bridge, store and catalog call; it is set once in the
        /// constructor and never changes.
        /// </summary>
        private readonly int s;

        /// <summary>
        /// Holds the section as a name, not an index; ResolveSectionName and ResolveSectionIndex
        /// convert it against the wall, footing or slab store chosen by ShellType.
        /// </summary>
        private string sectionProperty;
        private double localAxis;
        /// <summary>
        /// Holds either the spring's name or the label from ShellAreaSpringNameConverter.NoneLabel
        /// when the shell has no spring.
        /// </summary>
        private string areaSpring;
        /// <summary>
        /// Both mesh type fields are loaded from the same raw bridge value; ApplyToModel writes
        /// back only one of them, chosen by shell type.
        /// </summary>
        private ShellFloorMeshTypeKind floorMeshType;
        private ShellWallMeshTypeKind wallMeshType;
        private bool meshAtLines;
        private bool meshAtWallEdges;
        private bool meshAtVisibleGrids;
        private bool furtherMeshCookie;
        private double maxElementSize;
        /// <summary>
        /// The mesh line counts are shared by the floor rows (MeshLinesX/Y) and the wall rows
        /// (WallMeshLinesX/Y), so editing either pair changes the same value.
        /// </summary>
        private int meshLinesX;
        private int meshLinesY;
        private double meshDistance;
        /// <summary>
        /// Shared by AddRestraints and WallAddRestraints.
        /// </summary>
        private bool addRestraints;
        private bool autoEdgeConstraints;
        /// <summary>
        /// Display text built from the count of released edges, not the release data itself.
        /// </summary>
        private string edgeReleasesSummary;
        private string pierLabel;
        private double modifiersF11;
        private double modifiersF22;
        private double modifiersF12;
        private double modifiersM11;
        private double modifiersM22;
        private double modifiersM12;
        private double modifiersV13;
        private double modifiersV23;
        private double modifiersMass;
        private double modifiersWeight;

        public ShellAssignmentsPropertyModel(int shellIndex)
        {
            s = shellIndex;
            ReloadFromModel();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Read live from the bridge on each access rather than cached. Values 1, 2 and 4 are
        /// treated as floor, wall and footing; any other value is handled as a slab for section
        /// names and matches neither meshing group.
        /// </summary>
        public int ShellType
        {
            get { return StructuralModelAnalysisBridge.GetShellType(s); }
        }

        private bool IsFloor
        {
            get { return ShellType == 1; }
        }

        private bool IsWall
        {
            get { return ShellType == 2; }
        }

        private bool IsFooting
        {
            get { return ShellType == 4; }
        }

        private bool IsFloorOrFooting
        {
            get { return IsFloor || IsFooting; }
        }

        private bool IsWallOrFooting
        {
            get { return IsWall || IsFooting; }
        }

        /// <summary>
        /// Passing a null property name signals that every property may have changed, so bound
        /// views refresh all rows at once.
        /// </summary>
        private void Changed()
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(null));
        }

        /// <summary>
        /// Overwrites every field, so edits not yet passed to ApplyToModel are lost. Raises a
        /// single change notification at the end.
        /// </summary>
        public void ReloadFromModel()
        {
            int sect = StructuralModelAnalysisBridge.GetShellSection(s);
            sectionProperty = ResolveSectionName(sect);

            localAxis = StructuralModelAnalysisBridge.GetShellRotateAngle(s);

            // Spring index 0 means no spring. A failed lookup or a null entry also falls back to
            // the none label.
            int springIndex = StructuralModelAnalysisBridge.GetShellSpringIndex(s);
            StructuralAreaSpring spring;
            if (springIndex != 0 && SpringStoreAccess.TryGetAreaSpring(springIndex, out spring) && spring != null)
            {
                areaSpring = spring.Name;
            }
            else
            {
                areaSpring = ShellAreaSpringNameConverter.NoneLabel();
            }

            // A raw value that is not a defined ShellFloorMeshTypeKind member becomes 0.
            int meshTypeRaw = StructuralModelAnalysisBridge.GetShellMeshType(s);
            floorMeshType = (ShellFloorMeshTypeKind)(Enum.IsDefined(typeof(ShellFloorMeshTypeKind), meshTypeRaw)
                ? meshTypeRaw
                : 0);

            // The wall type uses a range check of 0 to 2 instead. For example, a raw 3 gives wall
            // type 0, while the floor type keeps 3 only if 3 is a defined member.
            int wt = meshTypeRaw;
            if (wt < 0 || wt > 2)
                wt = 0;
            wallMeshType = (ShellWallMeshTypeKind)wt;

            meshAtLines = StructuralModelAnalysisBridge.GetShellMeshAtBeams(s) != 0;
            meshAtWallEdges = StructuralModelAnalysisBridge.GetShellMeshAtWallEdges(s) != 0;
            meshAtVisibleGrids = StructuralModelAnalysisBridge.GetShellMeshAtGrids(s) != 0;
            furtherMeshCookie = StructuralModelAnalysisBridge.GetShellFurtherMesh(s) != 0;
            maxElementSize = StructuralModelAnalysisBridge.GetShellFurtherMeshVal(s);

            meshLinesX = StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(s);
            meshLinesY = StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(s);
            // For footings the raw values 1 and 2 count as rectangular-like whatever the floor
            // enum holds, so a footing qualifies through either of its two clauses.
            bool rectLike =
                (IsWall && (wallMeshType == ShellWallMeshTypeKind.RectangularMesh || wallMeshType == ShellWallMeshTypeKind.AutoMeshSize))
                || (IsFloorOrFooting && floorMeshType == ShellFloorMeshTypeKind.RectangularMesh)
                || (IsFooting && (wt == 1 || wt == 2));
            // For rectangular-like meshes the stored counts are shown one lower. For example, a
            // stored 5 appears as 4, and a stored 1 stays 1 because only values of 2 or more are
            // decremented.
            if (rectLike)
            {
                if (meshLinesX >= 2) meshLinesX--;
                if (meshLinesY >= 2) meshLinesY--;
            }

            // Zero or negative counts, whether stored that way or not decremented, are raised to
            // 1.
            if (meshLinesX < 1) meshLinesX = 1;
            if (meshLinesY < 1) meshLinesY = 1;

            meshDistance = StructuralModelAnalysisBridge.GetShellMeshDistance(s);
            // A zero, negative or near-zero stored distance is replaced by the global default in
            // Myglobals.MeshDictance.
            if (meshDistance < 1e-9) meshDistance = Myglobals.MeshDictance;

            addRestraints = StructuralModelAnalysisBridge.GetShellMeshEdgeRestraint(s) != 0;
            autoEdgeConstraints = StructuralModelAnalysisBridge.GetShellAutoEdgeConstraints(s) != 0;
            edgeReleasesSummary = BuildEdgeReleasesSummary(s);

            // A null or empty pier label is shown as "None"; ApplyToModel maps "None" back to an
            // empty label.
            string pier = PierLabelCatalog.Get(s);
            pierLabel = string.IsNullOrEmpty(pier) ? "None" : pier;

            modifiersF11 = StructuralModelAnalysisBridge.GetShellModifiersF11(s);
            modifiersF22 = StructuralModelAnalysisBridge.GetShellModifiersF22(s);
            modifiersF12 = StructuralModelAnalysisBridge.GetShellModifiersF12(s);
            modifiersM11 = StructuralModelAnalysisBridge.GetShellModifiersM11(s);
            modifiersM22 = StructuralModelAnalysisBridge.GetShellModifiersM22(s);
            modifiersM12 = StructuralModelAnalysisBridge.GetShellModifiersM12(s);
            modifiersV13 = StructuralModelAnalysisBridge.GetShellModifiersV13(s);
            modifiersV23 = StructuralModelAnalysisBridge.GetShellModifiersV23(s);
            modifiersMass = StructuralModelAnalysisBridge.GetShellModifiersMass(s);
            modifiersWeight = StructuralModelAnalysisBridge.GetShellModifiersWeight(s);

            Changed();
        }

        /// <summary>
        /// Writes the fields back through the bridge setters, then calls CommitShell, then rebuilds
        /// meshes. The rebuild comes last so it runs on the committed values.
        /// </summary>
        public void ApplyToModel()
        {
            // A name that resolves to 0, such as an empty or unknown name, leaves the shell's
            // current section unchanged rather than clearing it.
            int sectIdx = ResolveSectionIndex(sectionProperty);
            if (sectIdx > 0)
                StructuralModelAnalysisBridge.SetShellSection(s, sectIdx);

            StructuralModelAnalysisBridge.SetShellRotateAngle(s, localAxis);

            // Stays 0 when the none label is chosen or when no spring in 1..AreaSpring.Number
            // matches the name, so an unknown name clears the shell's spring. The first spring
            // with an exactly matching name wins.
            int springIdx = 0;
            if (!ShellAreaSpringNameConverter.IsNone(areaSpring))
            {
                for (int i = 1; i <= AreaSpring.Number; i++)
                {
                    StructuralAreaSpring sp;
                    if (SpringStoreAccess.TryGetAreaSpring(i, out sp) && sp != null && sp.Name == areaSpring)
                    {
                        springIdx = i;
                        break;
                    }
                }
            }

            StructuralModelAnalysisBridge.SetShellSpringIndex(s, springIdx);

            // Floors and footings take this branch and write the floor mesh type. Shell types that
            // are neither floor, footing nor wall skip every meshing setter.
            if (IsFloorOrFooting)
            {
                // Applies the same rules as ReloadFromModel: at least one line per direction, and
                // the global spacing in place of a zero or negative distance.
                int lx = Math.Max(1, meshLinesX);
                int ly = Math.Max(1, meshLinesY);
                double spacing = meshDistance > 1e-9 ? meshDistance : Myglobals.MeshDictance;

                // Also updates the Myglobals meshing defaults, so later fallbacks to
                // Myglobals.MeshDictance use the value just applied.
                Myglobals.MeshType = (int)floorMeshType;
                Myglobals.NumberOfMeshLinesX = lx;
                Myglobals.NumberOfMeshLinesY = ly;
                // If the global default was itself not positive, spacing is still not positive,
                // and the global value is left as it was.
                if (spacing > 1e-9) Myglobals.MeshDictance = spacing;

                StructuralModelAnalysisBridge.SetShellMeshType(s, (int)floorMeshType);
                StructuralModelAnalysisBridge.SetShellMeshAtBeams(s, meshAtLines ? 1 : 0);
                StructuralModelAnalysisBridge.SetShellMeshAtWallEdges(s, meshAtWallEdges ? 1 : 0);
                StructuralModelAnalysisBridge.SetShellMeshAtGrids(s, meshAtVisibleGrids ? 1 : 0);
                StructuralModelAnalysisBridge.SetShellFurtherMesh(s, furtherMeshCookie ? 1 : 0);
                StructuralModelAnalysisBridge.SetShellFurtherMeshVal(s, maxElementSize);
                StructuralModelAnalysisBridge.SetShellNumberOfMeshLinesX(s, lx);
                StructuralModelAnalysisBridge.SetShellNumberOfMeshLinesY(s, ly);
                StructuralModelAnalysisBridge.SetShellMeshDistance(s, spacing);

                // Stores the adjusted values back in the fields so the grid shows what was
                // written. For example, a MeshLinesX of 0 is written and shown as 1.
                meshLinesX = lx;
                meshLinesY = ly;
                meshDistance = spacing;
            }
            else if (IsWall)
            {
                // Walls write only the type, counts and distance. The mesh-at flags and
                // further-mesh settings are not written for walls.
                int lx = Math.Max(1, meshLinesX);
                int ly = Math.Max(1, meshLinesY);
                double spacing = meshDistance > 1e-9 ? meshDistance : Myglobals.MeshDictance;

                Myglobals.MeshType = (int)wallMeshType;
                Myglobals.NumberOfMeshLinesX = lx;
                Myglobals.NumberOfMeshLinesY = ly;
                if (spacing > 1e-9) Myglobals.MeshDictance = spacing;

                StructuralModelAnalysisBridge.SetShellMeshType(s, (int)wallMeshType);
                StructuralModelAnalysisBridge.SetShellNumberOfMeshLinesX(s, lx);
                StructuralModelAnalysisBridge.SetShellNumberOfMeshLinesY(s, ly);
                StructuralModelAnalysisBridge.SetShellMeshDistance(s, spacing);

                meshLinesX = lx;
                meshLinesY = ly;
                meshDistance = spacing;
            }

            // Restraint and edge-constraint flags are written for every shell type, outside the
            // type branches.
            StructuralModelAnalysisBridge.SetShellMeshEdgeRestraint(s, addRestraints ? 1 : 0);
            StructuralModelAnalysisBridge.SetShellAutoEdgeConstraints(s, autoEdgeConstraints ? 1 : 0);

            // The pier label is stored only for walls. "None", in any letter case, or an empty
            // value is stored as an empty string.
            if (IsWall)
            {
                string pier = pierLabel;
                if (string.IsNullOrEmpty(pier) || string.Equals(pier, "None", StringComparison.OrdinalIgnoreCase))
                    pier = string.Empty;
                PierLabelCatalog.Set(s, pier);
            }

            StructuralModelAnalysisBridge.SetShellModifiersF11(s, modifiersF11);
            StructuralModelAnalysisBridge.SetShellModifiersF22(s, modifiersF22);
            StructuralModelAnalysisBridge.SetShellModifiersF12(s, modifiersF12);
            StructuralModelAnalysisBridge.SetShellModifiersM11(s, modifiersM11);
            StructuralModelAnalysisBridge.SetShellModifiersM22(s, modifiersM22);
            StructuralModelAnalysisBridge.SetShellModifiersM12(s, modifiersM12);
            StructuralModelAnalysisBridge.SetShellModifiersV13(s, modifiersV13);
            StructuralModelAnalysisBridge.SetShellModifiersV23(s, modifiersV23);
            StructuralModelAnalysisBridge.SetShellModifiersMass(s, modifiersMass);
            StructuralModelAnalysisBridge.SetShellModifiersWeight(s, modifiersWeight);

            // Commits only after every setter has run, so the commit sees the full set of new
            // values.
            StructuralModelMutationService.CommitShell(s);

            if (IsWall || IsFloorOrFooting)
                RebuildShellMeshesAfterAssign();
        }

        /// <summary>
        /// Rebuilds every shell's analysis mesh, not only the mesh of this shell.
        /// </summary>
        private static void RebuildShellMeshesAfterAssign()
        {
            DROWcls.RebuildAllShellAnalysisMeshes();
        }

        /// <summary>
        /// Returns an empty string for index 0 or below, for a missing store entry and for a null
        /// entry. The store is chosen by ShellType: 2 for walls, 4 for footings, and slabs for
        /// anything else.
        /// </summary>
        private string ResolveSectionName(int section)
        {
            if (section <= 0) return string.Empty;
            if (ShellType == 2)
            {
                StructuralWall w;
                if (WallStoreAccess.TryGetWall(section, out w) && w != null) return w.Name;
            }
            else if (ShellType == 4)
            {
                StructuralFooting f;
                if (FootingStoreAccess.TryGetFooting(section, out f) && f != null) return f.Name;
            }
            else
            {
                StructuralSlab sl;
                if (SlabStoreAccess.TryGetSlab(section, out sl) && sl != null) return sl.Name;
            }

            return string.Empty;
        }

        /// <summary>
        /// Searches indices 1 to Number in the store that matches the shell type, comparing names
        /// exactly and case-sensitively. It returns the lowest matching index, so with duplicate
        /// names the first one wins, and returns 0 when the name is empty or not found.
        /// </summary>
        private int ResolveSectionIndex(string name)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            if (ShellType == 2)
            {
                for (int i = 1; i <= Wall.Number; i++)
                {
                    StructuralWall w;
                    if (WallStoreAccess.TryGetWall(i, out w) && w != null && w.Name == name) return i;
                }
            }
            else if (ShellType == 4)
            {
                for (int i = 1; i <= Footing.Number; i++)
                {
                    StructuralFooting f;
                    if (FootingStoreAccess.TryGetFooting(i, out f) && f != null && f.Name == name) return i;
                }
            }
            else
            {
                for (int i = 1; i <= Slab.Number; i++)
                {
                    StructuralSlab sl;
                    if (SlabStoreAccess.TryGetSlab(i, out sl) && sl != null && sl.Name == name) return i;
                }
            }

            return 0;
        }

        /// <summary>
        /// RefreshProperties.All makes the grid query the property list again after a change.
        /// </summary>
        [LangCategory("Assignments", "الإسنادات", "Назначения")]
        [LangDisplayName("Section Property", "خصائص المقطع", "Свойство сечения")]
        [TypeConverter(typeof(ShellSectionNameConverter))]
        [RefreshProperties(RefreshProperties.All)]
        public string SectionProperty
        {
            get { return sectionProperty; }
            set { sectionProperty = value; Changed(); }
        }

        [LangCategory("Assignments", "الإسنادات", "Назначения")]
        [LangDisplayName("Local Axis", "المحور المحلي", "Локальная ось")]
        public double LocalAxis
        {
            get { return localAxis; }
            set { localAxis = value; Changed(); }
        }

        [LangCategory("Assignments", "الإسنادات", "Назначения")]
        [LangDisplayName("Area Springs", "النوابض المساحية", "Площадные пружины")]
        [TypeConverter(typeof(ShellAreaSpringNameConverter))]
        public string AreaSprings
        {
            get { return areaSpring; }
            set { areaSpring = value; Changed(); }
        }

        [LangCategory("Assignments", "الإسنادات", "Назначения")]
        [LangDisplayName("Pier Label", "تسمية الركيزة", "Метка пилона")]
        [TypeConverter(typeof(ShellPierLabelConverter))]
        public string PierLabel
        {
            get { return pierLabel; }
            set { pierLabel = value; Changed(); }
        }

        /// <summary>
        /// Changing this value makes the grid refresh its rows, which matters because
        /// IsPropertyVisible uses floorMeshType to decide which floor rows to show.
        /// </summary>
        [LangCategory("Floor Meshing Options", "خيارات تقسيم البلاطة", "Параметры сетки плиты")]
        [LangDisplayName("Floor Meshing Type", "نوع تقسيم البلاطة", "Тип сетки плиты")]
        [RefreshProperties(RefreshProperties.All)]
        public ShellFloorMeshTypeKind FloorMeshingType
        {
            get { return floorMeshType; }
            set { floorMeshType = value; Changed(); }
        }

        [LangCategory("Floor Meshing Options", "خيارات تقسيم البلاطة", "Параметры сетки плиты")]
        [LangDisplayName("Mesh at Lines", "تقسيم عند الخطوط", "Сетка по линиям")]
        public bool MeshAtLines
        {
            get { return meshAtLines; }
            set { meshAtLines = value; Changed(); }
        }

        [LangCategory("Floor Meshing Options", "خيارات تقسيم البلاطة", "Параметры сетки плиты")]
        [LangDisplayName("Mesh at Wall Edges", "تقسيم عند حواف الجدران", "Сетка по краям стен")]
        public bool MeshAtWallEdges
        {
            get { return meshAtWallEdges; }
            set { meshAtWallEdges = value; Changed(); }
        }

        [LangCategory("Floor Meshing Options", "خيارات تقسيم البلاطة", "Параметры сетки плиты")]
        [LangDisplayName("Mesh at Visible Grids", "تقسيم عند الشبكات الظاهرة", "Сетка по видимым сеткам")]
        public bool MeshAtVisibleGrids
        {
            get { return meshAtVisibleGrids; }
            set { meshAtVisibleGrids = value; Changed(); }
        }

        /// <summary>
        /// Decides whether MaxElementSize is shown, so the grid must refresh the property list when
        /// it changes.
        /// </summary>
        [LangCategory("Floor Meshing Options", "خيارات تقسيم البلاطة", "Параметры сетки плиты")]
        [LangDisplayName("Further Mesh Cookie", "قطع تقسيم إضافية", "Доп. сетка cookie")]
        [RefreshProperties(RefreshProperties.All)]
        public bool FurtherMeshCookie
        {
            get { return furtherMeshCookie; }
            set { furtherMeshCookie = value; Changed(); }
        }

        [LangCategory("Floor Meshing Options", "خيارات تقسيم البلاطة", "Параметры сетки плиты")]
        [LangDisplayName("Max Element Size", "قياس العنصر الأعظمي", "Макс. размер элемента")]
        public double MaxElementSize
        {
            get { return maxElementSize; }
            set { maxElementSize = value; Changed(); }
        }

        /// <summary>
        /// Shares its field with WallMeshLinesX. IsPropertyVisible shows at most one of the two,
        /// because one needs a floor or footing and the other a wall.
        /// </summary>
        [LangCategory("Floor Meshing Options", "خيارات تقسيم البلاطة", "Параметры сетки плиты")]
        [LangDisplayName("Mesh Lines X", "خطوط التقسيم X", "Линии сетки X")]
        public int MeshLinesX
        {
            get { return meshLinesX; }
            set { meshLinesX = value; Changed(); }
        }

        [LangCategory("Floor Meshing Options", "خيارات تقسيم البلاطة", "Параметры сетки плиты")]
        [LangDisplayName("Mesh Lines Y", "خطوط التقسيم Y", "Линии сетки Y")]
        public int MeshLinesY
        {
            get { return meshLinesY; }
            set { meshLinesY = value; Changed(); }
        }

        /// <summary>
        /// Decides whether the wall line counts or MeshDistance are shown, so the grid refreshes
        /// its rows when it changes.
        /// </summary>
        [LangCategory("Wall/Footing Meshing Options", "خيارات تقسيم الجدار والأساس", "Параметры сетки стены/фундамента")]
        [LangDisplayName("Meshing Type", "نوع التقسيم", "Тип сетки")]
        [RefreshProperties(RefreshProperties.All)]
        public ShellWallMeshTypeKind WallMeshingType
        {
            get { return wallMeshType; }
            set { wallMeshType = value; Changed(); }
        }

        [LangCategory("Wall/Footing Meshing Options", "خيارات تقسيم الجدار والأساس", "Параметры сетки стены/фундамента")]
        [LangDisplayName("Mesh Distance", "مسافة التقسيم", "Шаг сетки")]
        public double MeshDistance
        {
            get { return meshDistance; }
            set { meshDistance = value; Changed(); }
        }

        [LangCategory("Wall/Footing Meshing Options", "خيارات تقسيم الجدار والأساس", "Параметры сетки стены/фундамента")]
        [LangDisplayName("Mesh Lines X", "خطوط التقسيم X", "Линии сетки X")]
        public int WallMeshLinesX
        {
            get { return meshLinesX; }
            set { meshLinesX = value; Changed(); }
        }

        [LangCategory("Wall/Footing Meshing Options", "خيارات تقسيم الجدار والأساس", "Параметры сетки стены/фундамента")]
        [LangDisplayName("Mesh Lines Y", "خطوط التقسيم Y", "Линии сетки Y")]
        public int WallMeshLinesY
        {
            get { return meshLinesY; }
            set { meshLinesY = value; Changed(); }
        }

        /// <summary>
        /// Shares its field with WallAddRestraints; this one is shown for floors and footings, the
        /// other for walls.
        /// </summary>
        [LangCategory("Floor Meshing Options", "خيارات تقسيم البلاطة", "Параметры сетки плиты")]
        [LangDisplayName("Add Restraints", "إضافة القيود", "Добавить связи")]
        public bool AddRestraints
        {
            get { return addRestraints; }
            set { addRestraints = value; Changed(); }
        }

        [LangCategory("Wall/Footing Meshing Options", "خيارات تقسيم الجدار والأساس", "Параметры сетки стены/фундамента")]
        [LangDisplayName("Add Restraints", "إضافة القيود", "Добавить связи")]
        public bool WallAddRestraints
        {
            get { return addRestraints; }
            set { addRestraints = value; Changed(); }
        }

        [LangCategory("Auto Edge Constraints", "قيود الحافة التلقائية", "Автосвязи краев")]
        [LangDisplayName("Create Auto Edge Constraints", "إنشاء قيود الحافة التلقائية", "Создать автосвязи краев")]
        public bool CreateAutoEdgeConstraints
        {
            get { return autoEdgeConstraints; }
            set { autoEdgeConstraints = value; Changed(); }
        }

        /// <summary>
        /// Shows only a count summary; the actual editing happens in ShellEdgeReleasesUiEditor.
        /// Setting the string changes only the displayed text, never the stored releases.
        /// </summary>
        [LangCategory("Edge Releases", "تحرير الحواف", "Освобождения краёв")]
        [LangDisplayName("Edge Releases", "تحرير الحواف", "Освобождения краёв")]
        [System.ComponentModel.Editor(typeof(ShellEdgeReleasesUiEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string EdgeReleases
        {
            get { return edgeReleasesSummary; }
            set { edgeReleasesSummary = value; Changed(); }
        }

        public int ShellIndex { get { return s; } }

        /// <summary>
        /// Call after the edge release store changes so the summary matches the new count.
        /// </summary>
        public void RefreshEdgeReleasesSummary()
        {
            edgeReleasesSummary = BuildEdgeReleasesSummary(s);
            Changed();
        }

        /// <summary>
        /// Picks the wording by Myglobals.TheLanguage: 1 selects the Arabic forms, which have
        /// separate words for one and two edges; 2 selects Russian; any other value selects
        /// English. A count of zero or below gives the "none" word. For example, 3 in English gives
        /// "3 edges".
        /// </summary>
        private static string BuildEdgeReleasesSummary(int shellIndex)
        {
            int n = ShellEdgeReleaseStore.CountReleasedEdges(shellIndex);
            if (Myglobals.TheLanguage == 1)
            {
                if (n <= 0) return "لا يوجد";
                if (n == 1) return "حافة واحدة";
                if (n == 2) return "حافتان";
                return n.ToString() + " حواف";
            }

            if (Myglobals.TheLanguage == 2)
            {
                if (n <= 0) return "Нет";
                if (n == 1) return "1 край";
                return n.ToString() + " краёв";
            }

            if (n <= 0) return "None";
            if (n == 1) return "1 edge";
            return n.ToString() + " edges";
        }

        /// <summary>
        /// Modifier values are copied to and from the bridge as given, with no range check here.
        /// </summary>
        [LangCategory("Property Modifiers", "معاملات تخفيض الصلابة", "Модификаторы свойств")]
        [LangDisplayName("Membrane F11 Modifier", "F11 المعامل الغشائي", "Модификатор F11")]
        public double ModifiersF11
        {
            get { return modifiersF11; }
            set { modifiersF11 = value; Changed(); }
        }

        [LangCategory("Property Modifiers", "معاملات تخفيض الصلابة", "Модификаторы свойств")]
        [LangDisplayName("Membrane F22 Modifier", "F22 المعامل الغشائي", "Модификатор F22")]
        public double ModifiersF22
        {
            get { return modifiersF22; }
            set { modifiersF22 = value; Changed(); }
        }

        [LangCategory("Property Modifiers", "معاملات تخفيض الصلابة", "Модификаторы свойств")]
        [LangDisplayName("Membrane F12 Modifier", "F12 المعامل الغشائي", "Модификатор F12")]
        public double ModifiersF12
        {
            get { return modifiersF12; }
            set { modifiersF12 = value; Changed(); }
        }

        [LangCategory("Property Modifiers", "معاملات تخفيض الصلابة", "Модификаторы свойств")]
        [LangDisplayName("Bending M11 Modifier", "M11 المعامل الانعطافي", "Модификатор M11")]
        public double ModifiersM11
        {
            get { return modifiersM11; }
            set { modifiersM11 = value; Changed(); }
        }

        [LangCategory("Property Modifiers", "معاملات تخفيض الصلابة", "Модификаторы свойств")]
        [LangDisplayName("Bending M22 Modifier", "M22 المعامل الانعطافي", "Модификатор M22")]
        public double ModifiersM22
        {
            get { return modifiersM22; }
            set { modifiersM22 = value; Changed(); }
        }

        [LangCategory("Property Modifiers", "معاملات تخفيض الصلابة", "Модификаторы свойств")]
        [LangDisplayName("Bending M12 Modifier", "M12 المعامل الانعطافي", "Модификатор M12")]
        public double ModifiersM12
        {
            get { return modifiersM12; }
            set { modifiersM12 = value; Changed(); }
        }

        [LangCategory("Property Modifiers", "معاملات تخفيض الصلابة", "Модификаторы свойств")]
        [LangDisplayName("Shear V13 Modifier", "V13 معامل القص", "Модификатор V13")]
        public double ModifiersV13
        {
            get { return modifiersV13; }
            set { modifiersV13 = value; Changed(); }
        }

        [LangCategory("Property Modifiers", "معاملات تخفيض الصلابة", "Модификаторы свойств")]
        [LangDisplayName("Shear V23 Modifier", "V23 معامل القص", "Модификатор V23")]
        public double ModifiersV23
        {
            get { return modifiersV23; }
            set { modifiersV23 = value; Changed(); }
        }

        [LangCategory("Property Modifiers", "معاملات تخفيض الصلابة", "Модификаторы свойств")]
        [LangDisplayName("Mass", "الكتلة", "Масса")]
        public double ModifiersMass
        {
            get { return modifiersMass; }
            set { modifiersMass = value; Changed(); }
        }

        [LangCategory("Property Modifiers", "معاملات تخفيض الصلابة", "Модификаторы свойств")]
        [LangDisplayName("Weight", "الوزن", "Вес")]
        public double ModifiersWeight
        {
            get { return modifiersWeight; }
            set { modifiersWeight = value; Changed(); }
        }

        /// <summary>
        /// The descriptor members call TypeDescriptor with noCustomTypeDesc set to true. This reads
        /// the class's own metadata without calling back into this ICustomTypeDescriptor
        /// implementation, which avoids endless recursion.
        /// </summary>
        public System.ComponentModel.AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        /// <summary>
        /// Every descriptor, whether filtered or not, reads from and writes to this instance.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        /// <summary>
        /// Both GetProperties overloads filter their results, so a grid sees the same visibility
        /// rules whichever overload it calls.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return FilterProperties(TypeDescriptor.GetProperties(this, attributes, true));
        }

        public PropertyDescriptorCollection GetProperties()
        {
            return FilterProperties(TypeDescriptor.GetProperties(this, true));
        }

        /// <summary>
        /// Keeps the descriptors in source order and drops those that IsPropertyVisible rejects;
        /// the result is rebuilt on each call.
        /// </summary>
        private PropertyDescriptorCollection FilterProperties(PropertyDescriptorCollection source)
        {
            System.Collections.Generic.List<PropertyDescriptor> kept = new System.Collections.Generic.List<PropertyDescriptor>();
            foreach (PropertyDescriptor pd in source)
            {
                if (!IsPropertyVisible(pd.Name))
                    continue;
                kept.Add(pd);
            }

            return new PropertyDescriptorCollection(kept.ToArray());
        }

        /// <summary>
        /// Acts as an allow list. Names not listed, including ShellType and ShellIndex, fall to the
        /// default case and stay hidden. Footings get the floor rows through IsFloorOrFooting but
        /// none of the wall-group rows, since those need IsWall. For example, a floor with
        /// AutoCookieCut and FurtherMeshCookie on shows the four mesh-at rows, the cookie row and
        /// MaxElementSize, but not MeshLinesX.
        /// </summary>
        private bool IsPropertyVisible(string name)
        {
            switch (name)
            {
                case "SectionProperty":
                case "LocalAxis":
                case "AreaSprings":
                case "CreateAutoEdgeConstraints":
                case "EdgeReleases":
                case "ModifiersF11":
                case "ModifiersF22":
                case "ModifiersF12":
                case "ModifiersM11":
                case "ModifiersM22":
                case "ModifiersM12":
                case "ModifiersV13":
                case "ModifiersV23":
                case "ModifiersMass":
                case "ModifiersWeight":
                    return true;
                case "PierLabel":
                    return IsWall;
                case "FloorMeshingType":
                case "AddRestraints":
                    return IsFloorOrFooting;
                case "MeshAtLines":
                case "MeshAtWallEdges":
                case "MeshAtVisibleGrids":
                case "FurtherMeshCookie":
                    return IsFloorOrFooting && floorMeshType == ShellFloorMeshTypeKind.AutoCookieCut;
                case "MaxElementSize":
                    return IsFloorOrFooting &&
                        floorMeshType == ShellFloorMeshTypeKind.AutoCookieCut &&
                        furtherMeshCookie;
                case "MeshLinesX":
                case "MeshLinesY":
                    return IsFloorOrFooting && floorMeshType == ShellFloorMeshTypeKind.RectangularMesh;
                case "WallMeshingType":
                case "WallAddRestraints":
                    return IsWall;
                case "WallMeshLinesX":
                case "WallMeshLinesY":
                    return IsWall && wallMeshType == ShellWallMeshTypeKind.RectangularMesh;
                // A wall shows either the line counts or the distance, never both, since each
                // requires a different wallMeshType.
                case "MeshDistance":
                    return IsWall && wallMeshType == ShellWallMeshTypeKind.AutoMeshSize;
                default:
                    return false;
            }
        }
    }
}
