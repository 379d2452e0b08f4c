/*
 * Turns a parsed IFC data model into a numbered analysis model of materials, sections, joints,
 * frame members, shell elements and stories. Build runs the steps in a fixed order because each
 * step reads lookup tables that earlier steps fill: material name to index, section name to
 * unified representative, and IFC point Id to joint index. Frame members are traced from each
 * element's local placement and extruded solid, or from a faceted brep turned into one. Their ends
 * snap to existing joints within glob.Point_Unit, and their section, material and rotation angle
 * are resolved from the tables. Walls and slabs become shell elements whose corner joints come
 * from the placement centre, the reference direction and the profile polygon. Section unification
 * replaces the Sections list of the data model passed in, so Build changes its input.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MIBEZO.Classes
{
    public class StructuralModelBuilder
    {
        /// <summary>
        /// Shared with the caller and changed during Build, because UnifySections replaces its
        /// Sections list with the merged one.
        /// </summary>
        private readonly IFCDataModel _ifcData;
        private readonly ImportOptions _options;
        /// <summary>
        /// Chooses the alternate axis conventions in CalculateRotationAngle; the two-argument
        /// constructor leaves it false.
        /// </summary>
        private readonly bool _isTekla;

        /// <summary>
        /// Maps an IFC point Id to its 1-based joint index. Only BuildJoints fills it, so joints
        /// added later by AddOrGetJoint have no entry.
        /// </summary>
        private readonly Dictionary<int, int> _idToJointIndex;
        /// <summary>
        /// Material name to 1-based index. When two materials share a name, both are added to the
        /// model and the later index wins here.
        /// </summary>
        private readonly Dictionary<string, int> _materialNameToIndex;
        /// <summary>
        /// Holds only the names of unified representatives, because BuildSections iterates the list
        /// after merging; duplicate names must go through _unifiedSectionMapping first.
        /// </summary>
        private readonly Dictionary<string, int> _sectionNameToIndex;
        /// <summary>
        /// Every parsed section name, duplicates included, maps to the representative that kept its
        /// geometry key; it is assigned in BuildSections and is null before then with this
        /// constructor.
        /// </summary>
        private Dictionary<string, IFCSection> _unifiedSectionMapping;
        // Every parsed profile, merged duplicates included, for the walls' and slabs' extrusions.
        private List<IFCSection> _parsedSections = new List<IFCSection>();

        /// <summary>
        /// A call with only two arguments binds to the two-parameter constructor below, because C#
        /// prefers the overload that needs no default arguments. This one runs only when isTekla is
        /// passed explicitly.
        /// </summary>
        public StructuralModelBuilder(IFCDataModel ifcData, ImportOptions options, bool isTekla = false)
        {
            _ifcData = ifcData;
            _options = options;
            _isTekla = isTekla;
            _idToJointIndex = new Dictionary<int, int>();
            _materialNameToIndex = new Dictionary<string, int>();
            _sectionNameToIndex = new Dictionary<string, int>();
        }

        /// <summary>
        /// Order matters: sections read the material table, frames read the section tables and snap
        /// to the joints made from IFC points, the material pass needs the finished frames, and
        /// shells read _parsedSections. Stories depend on nothing else.
        /// </summary>
        public StructuralModel Build()
        {
            var model = new StructuralModel();

            BuildMaterials(model);
            BuildSections(model);
            BuildJoints(model);
            BuildFrameElements(model);

            // بعد از ساخت تمام FrameElements، Materialها را به Sectionها اختصاص دهید
            AssignMaterialsToSectionsFromFrameElements(model);


            // Shells run after frames, so a wall or slab corner within tolerance of a frame end
            // reuses that joint instead of adding a new one.
            BuildShellElements(model);
            BuildStories(model);

            return model;
        }


        /// <summary>
        /// Same as the three-argument constructor with isTekla false, except that it also creates
        /// an empty _unifiedSectionMapping, which BuildSections later replaces.
        /// </summary>
        public StructuralModelBuilder(IFCDataModel ifcData, ImportOptions options)
        {
            _ifcData = ifcData;
            _options = options;
            _idToJointIndex = new Dictionary<int, int>();
            _materialNameToIndex = new Dictionary<string, int>();
            _sectionNameToIndex = new Dictionary<string, int>();
            _unifiedSectionMapping = new Dictionary<string, IFCSection>();
        }

        private void BuildMaterials(StructuralModel model)
        {
            // Indices start at 1 and follow the order of _ifcData.Materials, so the first material
            // is 1.
            int index = 1;

            foreach (var ifcMaterial in _ifcData.Materials)
            {
                var material = new StructuralMaterial
                {
                    Index = index++,
                    Name = ifcMaterial.Name,
                    YoungModulus = ifcMaterial.YoungModulus,
                    PoissonRatio = ifcMaterial.PoissonRatio,
                    MassDensity = ifcMaterial.MassDensity,
                    CompressiveStrength = ifcMaterial.CompressiveStrength,
                    YieldStress = ifcMaterial.YieldStress,
                    UltimateStress = ifcMaterial.UltimateStress,
                    ThermalExpansionCoefficient = ifcMaterial.ThermalExpansionCoefficient,
                    ShearModulus = ifcMaterial.ShearModulus
                };

                model.Materials.Add(material);
                // Indexer assignment, so a repeated name overwrites the earlier entry instead of
                // throwing.
                _materialNameToIndex[ifcMaterial.Name] = material.Index;
            }
        }

        /// <summary>
        /// Every IFC point becomes a joint, profile and polyline points included, so later members
        /// snap onto these first.
        /// </summary>
        private void BuildJoints(StructuralModel model)
        {
            int index = 1;

            foreach (var ifcPoint in _ifcData.Points)
            {
                var joint = new StructuralJoint
                {
                    Index = index++,
                    X = ifcPoint.X,
                    Y = ifcPoint.Y,
                    Z = ifcPoint.Z
                };

                model.Joints.Add(joint);
                // A repeated point Id keeps the index of its last occurrence.
                _idToJointIndex[ifcPoint.Id] = joint.Index;
            }
        }

        private void BuildSections(StructuralModel model)
        {
            // The reference is taken before UnifySections swaps in the merged list, so
            // _parsedSections keeps every profile while _ifcData.Sections ends up holding only
            // representatives.
            _parsedSections = _ifcData.Sections;
            _unifiedSectionMapping = UnifySections(_ifcData);

            int index = 1;

            // Runs over the merged list, so each model section is one representative and section
            // indices count representatives only.
            foreach (var ifcSection in _ifcData.Sections)
            {
                var section = new StructuralSection
                {
                    Index = index++,
                    Name = ifcSection.Name,
                    Type = ifcSection.Type,
                    Width = ifcSection.Width,
                    Depth = ifcSection.Depth,

                    // اضافه کردن پارامترهای جدید
                    FlangeWidth = ifcSection.FlangeWidth,
                    FlangeWidthB = ifcSection.FlangeWidthB,
                    WebThickness = ifcSection.WebThickness,
                    WebThicknessB = ifcSection.WebThicknessB,
                    FlangeThickness = ifcSection.FlangeThickness,
                    FlangeThicknessB = ifcSection.FlangeThicknessB,


                    Area = ifcSection.Area,
                    TorsionalConstant = ifcSection.TorsionalConstant,
                    MomentOfInertia33 = ifcSection.MomentOfInertia33,
                    MomentOfInertia22 = ifcSection.MomentOfInertia22,
                    ShearArea2 = ifcSection.ShearArea2,
                    ShearArea3 = ifcSection.ShearArea3,
                    SectionModulus22Pos = ifcSection.SectionModulus22Pos,
                    SectionModulus33Pos = ifcSection.SectionModulus33Pos,
                    SectionModulus22Neg = ifcSection.SectionModulus22Neg,
                    SectionModulus33Neg = ifcSection.SectionModulus33Neg,
                    rotationAngle = ifcSection.rotationAngle,
                    Points = new List<IFCPoint>(ifcSection.Points),


                };

                // A section whose material name is empty or unknown keeps no material here, but
                // AssignMaterialsToSectionsFromFrameElements may set one later.
                if (!string.IsNullOrEmpty(ifcSection.MaterialName) &&
                    _materialNameToIndex.ContainsKey(ifcSection.MaterialName))
                {
                    section.MaterialIndex = _materialNameToIndex[ifcSection.MaterialName];
                }

                model.Sections.Add(section);
                _sectionNameToIndex[ifcSection.Name] = section.Index;
            }
        }
        /// <summary>
        /// The key joins the type and eight dimensions, each formatted with four decimals. For
        /// example, widths 0.30001 and 0.30004 both print as 0.3000, so those profiles merge.
        /// Material and profile points are not part of the key.
        /// </summary>
        private string GetSectionKey(IFCSection section)
        {


            return
           $"{section.Type}_{section.Width:F4}_{section.Depth:F4}_{section.WebThickness:F4}_{section.FlangeThickness:F4}" +
           $"_{section.FlangeThicknessB:F4}_{section.FlangeWidth:F4}_{section.FlangeWidthB:F4}_{section.rotationAngle:F4}";
        }

        // تابع یکپارچه‌سازی Sectionها بر اساس مشخصات هندسی یکسان
        private Dictionary<string, IFCSection> UnifySections(IFCDataModel dataModel)
        {
            // sectionList keeps the first section seen for each key, in input order; nameToSection
            // maps every name to the representative.
            var sectionList = new List<IFCSection>();
            var nameToSection = new Dictionary<string, IFCSection>();
            var sectionKeyToUnique = new Dictionary<string, IFCSection>();

            foreach (var section in dataModel.Sections)
            {
                var key = GetSectionKey(section);

                // With sections A then B sharing a key, A becomes the representative and B maps to
                // A. Only A stays in the list.
                if (sectionKeyToUnique.ContainsKey(key))
                {
                    nameToSection[section.Name] = sectionKeyToUnique[key];
                }
                else
                {
                    sectionKeyToUnique[key] = section;
                    sectionList.Add(section);
                    nameToSection[section.Name] = section;
                }
            }
            // Side effect: the shared data model now holds only the representatives; lookups by
            // Id of a merged duplicate go to the parsed list.
            dataModel.Sections = sectionList;
            // Keyed by name, so two sections with the same name leave only the later one's
            // mapping.
            return nameToSection;
        }




        /// <summary>
        /// Columns are added before beams, so frame indices number all columns first. Elements
        /// whose placement or geometry cannot be resolved are dropped without an index.
        /// </summary>
        private void BuildFrameElements(StructuralModel model)
        {
            // ایجاد المان‌های ستون
            foreach (var column in _ifcData.Columns)
            {
                // The frame is added right away because CreateFrameElement numbers the next frame
                // from model.FrameElements.Count.
                var frameElement = CreateFrameElement(column, model);
                if (frameElement != null)
                {
                    model.FrameElements.Add(frameElement);
                }
            }

            // ایجاد المان‌های تیر
            foreach (var beam in _ifcData.Beams)
            {
                var frameElement = CreateFrameElement(beam, model);
                if (frameElement != null)
                {
                    model.FrameElements.Add(frameElement);
                }
            }
        }

        /// <summary>
        /// For each section, the first frame in list order that uses it and has a material sets the
        /// section's material, replacing any material from BuildSections. Columns come first, so a
        /// column's material beats a beam's.
        /// </summary>
        private void AssignMaterialsToSectionsFromFrameElements(StructuralModel model)
        {
            foreach (var section in model.Sections)
            {
                // همه FrameElementهایی که از این Section استفاده می‌کنند
                var framesWithSection = model.FrameElements
                    .Where(f => f.SectionIndex == section.Index && f.MaterialIndex > 0);

                // The query is deferred, so Any and First each scan the frame list again.
                if (framesWithSection.Any())
                {
                    // می‌توانیم از اولین Material پیدا شده استفاده کنیم
                    var firstFrameWithMaterial = framesWithSection.First();
                    // Sections used by no frame with a material keep whatever BuildSections gave
                    // them.
                    section.MaterialIndex = firstFrameWithMaterial.MaterialIndex;

                    // همچنین نام Material را هم می‌توانیم ذخیره کنیم
                    section.MaterialName = firstFrameWithMaterial.MaterialName;
                }
            }
        }

        /// <summary>
        /// Takes its direction from the raw AxisRef with no default, so the axis must resolve. The
        /// start joint comes from _idToJointIndex, so the origin point's Id must have been mapped
        /// by BuildJoints or the indexer throws.
        /// </summary>
        private StructuralFrameElement CreateFrameElement0(IFCStructuralElement element, StructuralModel model)
        {
            var localPlacement = GetLocalPlacement(element.ObjectPlacementRef);
            if (localPlacement == null) return null;
            var placement = GetPlacement(localPlacement.RelativePlacementRef);
            if (placement == null) return null;
            var extrusion = GetExtrusion(element.RepresentationRef);
            if (extrusion == null) return null;

            var originPoint = GetPoint(placement.LocationRef);
            if (originPoint == null) return null;

            // محاسبه نقاط ابتدا و انتها
            var direction = GetDirection(placement.AxisRef);




            // The end lies at origin plus axis times extrusion depth. For example, (2,3,0) with
            // axis (0,0,1) and depth 3.5 gives (2,3,3.5).
            var endPoint = CalculateEndPoint(originPoint, direction, extrusion.Depth);

            // ایجاد یا پیدا کردن جوینت‌های مربوطه
            var endJointIndex = AddOrGetJoint(endPoint, model);

            // Only the end point goes through tolerance matching; the start is the exact joint
            // made from the origin point.
            var StartjointIndex = _idToJointIndex[originPoint.Id];



            var frame = new StructuralFrameElement
            {
                Index = model.FrameElements.Count + 1,
                Name = element.Name ?? $"{element.GetType().Name}_{element.Id}",
                StartJointIndex = StartjointIndex,
                EndJointIndex = endJointIndex,
                Length = CalculateLength(originPoint, endPoint),
                Type = DetermineElementType(originPoint, endPoint) // ستون یا تیر
            };

            // استخراج مقطع از نمایش
            var sectionName = GetSectionFromExtrusion(element.RepresentationRef, _ifcData);



            if (!string.IsNullOrEmpty(sectionName))
            {
                if (_unifiedSectionMapping.ContainsKey(sectionName))
                {
                    var unifiedSection = _unifiedSectionMapping[sectionName];
                    frame.SectionIndex = _sectionNameToIndex[unifiedSection.Name];
                }
                else if (_sectionNameToIndex.ContainsKey(sectionName))
                {
                    frame.SectionIndex = _sectionNameToIndex[sectionName];
                }
            }



            // اختصاص material
            if (!string.IsNullOrEmpty(element.MaterialName) &&
                _materialNameToIndex.ContainsKey(element.MaterialName))
            {
                frame.MaterialName = element.MaterialName;
                frame.MaterialIndex = _materialNameToIndex[element.MaterialName];
            }




            frame.RotationAngle = CalculateRotationAngle(element, model);

            return frame;
        }

        /// <summary>
        /// Returns null when the local placement, its Axis2Placement3D, the extrusion or the origin
        /// point is missing. Otherwise both ends snap to joints within glob.Point_Unit and the
        /// section, material and rotation are filled in.
        /// </summary>
        private StructuralFrameElement CreateFrameElement(IFCStructuralElement element, StructuralModel model)
        {
            var localPlacement = GetLocalPlacement(element.ObjectPlacementRef);
            if (localPlacement == null) return null;

            var placement = GetPlacement(localPlacement.RelativePlacementRef);
            if (placement == null) return null;

            var extrusion = GetExtrusion(element.RepresentationRef);
            if (extrusion == null) return null;

            // محاسبه نقاط ابتدا و انتها
            StructuralPoint startPoint;
            StructuralPoint endPoint;
            // The branch that copies the extrusion's own StartPoint and EndPoint needs this value
            // to be 10 and both points set. With the value 1 the placement branch below runs.
            int ExportGeometryMode = 1;



            if (extrusion.StartPoint != null && extrusion.EndPoint != null && ExportGeometryMode == 10)
            {
                // استفاده از نقاط ابتدا و انتهای مستقیم از extrusion
                startPoint = new StructuralPoint
                {
                    X = extrusion.StartPoint.X,
                    Y = extrusion.StartPoint.Y,
                    Z = extrusion.StartPoint.Z
                };

                endPoint = new StructuralPoint
                {
                    X = extrusion.EndPoint.X,
                    Y = extrusion.EndPoint.Y,
                    Z = extrusion.EndPoint.Z
                };
            }
            else
            {
                // محاسبه بر اساس روش قبلی
                var originPoint = GetPoint(placement.LocationRef);
                if (originPoint == null) return null;

                // نقطه شروع
                startPoint = new StructuralPoint
                {
                    X = originPoint.X,
                    Y = originPoint.Y,
                    Z = originPoint.Z
                };

                // Falls back to (0,0,1) when AxisRef is 0 or unresolved, so an element without an
                // axis is traced vertically, like a column.
                var direction = GetElementDirection(placement);

                // محاسبه نقطه پایان
                endPoint = CalculateEndPoint(startPoint, direction, extrusion.Depth);
            }

            // ایجاد یا پیدا کردن جوینت‌های مربوطه
            var startJointIndex = AddOrGetJoint(startPoint, model);
            // The direction is used as given, so the length equals the extrusion depth only for a
            // unit direction. For example, origin (0,0,0), axis (0,0,1), depth 3 gives the end
            // (0,0,3), length 3 and type Column.
            var endJointIndex = AddOrGetJoint(endPoint, model);

            // ایجاد المان فریم
            var frame = new StructuralFrameElement
            {
                Index = model.FrameElements.Count + 1,
                Name = element.Name ?? $"{element.GetType().Name}_{element.Id}",
                StartJointIndex = startJointIndex,
                EndJointIndex = endJointIndex,
                Length = CalculateLength(startPoint, endPoint),
                Type = DetermineElementType(startPoint, endPoint)
            };

            // استخراج مقطع از نمایش
            var sectionName = GetSectionFromExtrusion(element.RepresentationRef, _ifcData);

            // The unified map is tried first so a merged duplicate name resolves to its
            // representative's index. The plain name lookup is a fallback, and SectionIndex stays
            // unset when neither knows the name.
            if (!string.IsNullOrEmpty(sectionName))
            {
                if (_unifiedSectionMapping.ContainsKey(sectionName))
                {
                    var unifiedSection = _unifiedSectionMapping[sectionName];
                    frame.SectionIndex = _sectionNameToIndex[unifiedSection.Name];
                }
                else if (_sectionNameToIndex.ContainsKey(sectionName))
                {
                    frame.SectionIndex = _sectionNameToIndex[sectionName];
                }
            }

            // اختصاص material
            if (!string.IsNullOrEmpty(element.MaterialName) &&
                _materialNameToIndex.ContainsKey(element.MaterialName))
            {
                // Both name and index are set only when the element's material is in the table;
                // otherwise they stay unset.
                frame.MaterialName = element.MaterialName;
                frame.MaterialIndex = _materialNameToIndex[element.MaterialName];
            }

            // محاسبه زاویه دوران
            frame.RotationAngle = CalculateRotationAngle(element, model);

            // The frame's Index is Count + 1, so the caller must add it to model.FrameElements
            // before creating the next frame, or two frames get the same index.
            return frame;
        }

        /// <summary>
        /// Returns the name of the first profile it can resolve from an extruded solid in the
        /// element's representations, trying a polyline, then a derived profile's parent, then a
        /// parsed section. It returns null when the shape, representations or profile cannot be
        /// found.
        /// </summary>
        private string GetSectionFromExtrusion(int representationRef, IFCDataModel dataModel)
        {
            // پیدا کردن ProductDefinitionShape که به RepresentationRef مرتبط باشد
            var productShape = dataModel.ProductDefinitionShapes
                .FirstOrDefault(ps => ps.Id == representationRef);

            if (productShape == null) return null;

            // پیدا کردن ShapeRepresentations مربوطه
            List<int> repRefs = new List<int>();

            // بررسی browsing collection of representations
            if (productShape.RepresentationRefs != null && productShape.RepresentationRefs.Count > 0)
            {
                // A non-empty RepresentationRefs list takes precedence, and the single
                // RepresentationRef is used only when the list is null or empty.
                for (int i = 0; i < productShape.RepresentationRefs.Count; i++)
                {
                    repRefs.Add(productShape.RepresentationRefs[i]);
                }
            }
            else if (productShape.RepresentationRef != 0)
            {
                repRefs.Add(productShape.RepresentationRef);
            }

            foreach (var repRef in repRefs)
            {
                var shapeRep = dataModel.ShapeRepresentations.FirstOrDefault(sr => sr.Id == repRef);
                if (shapeRep == null) continue;

                foreach (var itemRef in shapeRep.ItemsRef)
                {
                    // بررسی وجود extrusion
                    var extrusion = dataModel.ExtrudedAreaSolids.FirstOrDefault(e => e.Id == itemRef);
                    // Items that are not extruded solids are skipped, and an extrusion whose
                    // profile cannot be resolved lets the search move on to the next item.
                    if (extrusion != null)
                    {
                        // پیدا کردن Section مربوط به extrusion
                        var polyline = dataModel.PolylineSections.FirstOrDefault(ps => ps.Id == extrusion.SweptAreaRef);
                        // A polyline's name is returned even if no section has that name, in which
                        // case the frame gets no section index.
                        if (polyline != null)
                        {
                            return polyline.Name;
                        }

                        // بررسی Derived profile
                        var derivedProfile = dataModel.DerivedProfileDefs.FirstOrDefault(dp => dp.Id == extrusion.SweptAreaRef);
                        // When a derived profile exists but its parent is not found, the direct
                        // section check in the else branch is not tried.
                        if (derivedProfile != null)
                        {
                            // Parents are looked up among all parsed profiles, so a parent that
                            // was merged away is found too and resolves through its name.
                            var parentSection = _parsedSections.FirstOrDefault(s => s.Id == derivedProfile.ParentProfileRef);
                            if (parentSection != null)
                            {
                                return parentSection.Name;
                            }
                        }
                        else
                        {
                            // بررسی مقطع ساده بدون Derived
                            var directSec = _parsedSections.FirstOrDefault(s => s.Id == extrusion.SweptAreaRef);
                            // _parsedSections is searched instead of _ifcData.Sections so a
                            // profile that was merged into another can still be found by its Id.
                            if (directSec != null)
                            {
                                return directSec.Name;
                            }
                        }
                    }
                }
            }

            return null; // در صورت عدم یافتن مقطع
        }

        /// <summary>
        /// Returns a new StructuralPoint copying the Id and coordinates, or null when no IFC point
        /// has that Id.
        /// </summary>
        private StructuralPoint GetPoint(int pointRef)
        {
            var ifcPoint = _ifcData.Points.FirstOrDefault(p => p.Id == pointRef);
            if (ifcPoint == null) return null;

            return new StructuralPoint
            {
                Id = ifcPoint.Id,
                X = ifcPoint.X,
                Y = ifcPoint.Y,
                Z = ifcPoint.Z
            };
        }

        /// <summary>
        /// Null when no placement has this Id; callers treat that as "skip the element".
        /// </summary>
        private IFCAxis2Placement3D GetPlacement(int placementRef)
        {
            return _ifcData.Placements.FirstOrDefault(p => p.Id == placementRef);
        }

        private IFCLocalPlacement GetLocalPlacement(int placementRef)
        {
            // Reference 0 stands for "no placement" and returns null without searching.
            if (placementRef == 0) return null;
            return _ifcData.LocalPlacements.FirstOrDefault(lp => lp.Id == placementRef);
        }

        /// <summary>
        /// Returns the first extruded solid found in the representations, in list order. Only when
        /// none exists does it look for a faceted brep and convert it into a synthetic extrusion.
        /// </summary>
        private IFCExtrudedAreaSolid GetExtrusion(int representationRef)
        {
            // بررسی representationRef
            if (representationRef == 0) return null;

            // پیدا کردن ProductDefinitionShape
            var productShape = _ifcData.ProductDefinitionShapes.FirstOrDefault(p => p.Id == representationRef);
            if (productShape == null) return null;

            // جمع‌آوری همه RepresentationRef های موجود
            List<int> repRefs = new List<int>();

            // بررسی browsing collection of representations
            if (productShape.RepresentationRefs != null && productShape.RepresentationRefs.Count > 0)
            {
                for (int i = 0; i < productShape.RepresentationRefs.Count; i++)
                {
                    repRefs.Add(productShape.RepresentationRefs[i]);
                }
            }
            else if (productShape.RepresentationRef != 0)
            {
                repRefs.Add(productShape.RepresentationRef);
            }

            // جستجو در تمام Representations
            IFCShapeRepresentation bodyRepresentation = null;

            // The Body representation is only remembered here; it does not outrank an extrusion in
            // an earlier representation, which is returned at once.
            foreach (int repRef in repRefs)
            {
                var representation = GetShapeRepresentation(repRef);
                if (representation == null) continue;

                // بررسی Body representations که اولویت دارند
                if (bodyRepresentation == null && representation.RepresentationIdentifier == "Body")
                {
                    bodyRepresentation = representation;
                }

                // جستجو برای extrusions
                var extrusion = GetExtrudedAreaSolid(representation.ItemsRef);
                // The first matching item in ItemsRef order wins.
                if (extrusion != null)
                {
                    return extrusion;
                }
            }

            // اگر Body representation پیدا شد اما extrusion نداشت، دوباره جستجو کن
            var representationToSearch = bodyRepresentation ?? GetShapeRepresentation(productShape.RepresentationRef);
            // Without a Body representation it falls back to the single RepresentationRef, which
            // may be 0 when only the list was filled; then nothing is found and null is returned.
            if (representationToSearch != null)
            {
                // جستجو برای FacetedBreps
                var brep = GetFacetedBrep(representationToSearch.ItemsRef);
                // Only the first faceted brep among the items is considered.
                if (brep != null)
                {
                    // تبدیل FacetedBrep به extrusion
                    var convertedExtrusion = ConvertFacetedBrepToExtrusion(brep);
                    if (convertedExtrusion != null)
                    {
                        return convertedExtrusion;
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Returns the first item that is a faceted brep, in ItemsRef order, or null.
        /// </summary>
        private IFCFacetedBrep GetFacetedBrep(List<int> itemsRefs)
        {
            foreach (var refId in itemsRefs)
            {
                var f = _ifcData.FacetedBreps.FirstOrDefault(fb => fb.Id == refId);
                if (f != null)
                    return f;
            }
            return null;
        }

        // تابع کمکی برای محاسبه دقیق عرض از FacedBrep
        private IFCExtrudedAreaSolid ConvertFacetedBrepToExtrusion0(IFCFacetedBrep facetedBrep)
        {
            // Pairs every two corners of a face, diagonals included, and keeps the second largest
            // distance. For a 3 by 4 rectangle the distances are 5, 5, 4, 4, 3, 3, so the face
            // gives 5, and the largest value over all faces becomes Depth.
            double Point_Unit = glob.Point_Unit;
            var closedShell = _ifcData.ClosedShells
                .FirstOrDefault(cs => cs.Id == facetedBrep.OuterBoundRef);
            if (closedShell == null) return null;

            // محاسبه عرض با جستجوی دقیق‌ تر
            var potentialWidths = new List<double>();

            // بررسی یال‌ها و نقاط برای تشخیص دقیق عرض
            foreach (var faceRef in closedShell.FaceRefs)
            {
                var face = _ifcData.Faces
                    .FirstOrDefault(f => f.Id == faceRef);
                if (face == null) continue;

                var outerBound = _ifcData.FaceOuterBounds
                    .FirstOrDefault(fob => fob.Id == face.BoundRef);
                if (outerBound == null) continue;

                var polyLoop = _ifcData.PolyLoops
                    .FirstOrDefault(pl => pl.Id == outerBound.PolyLoopRef);
                if (polyLoop == null) continue;

                // پیدا کردن همه نقاط
                var allPoints = new List<IFCPoint>();
                foreach (var pointRef in polyLoop.PointRefs)
                {
                    var point = _ifcData.Points
                        .FirstOrDefault(p => p.Id == pointRef);
                    if (point != null)
                        allPoints.Add(point);
                }

                // A loop with fewer than two resolved points has no distance and adds nothing.
                if (allPoints.Count < 2) continue;

                // محاسبه فاصله‌های دقیق بین نقاط
                var potentialDistances = new List<double>();
                for (int i = 0; i < allPoints.Count; i++)
                {
                    for (int j = i + 1; j < allPoints.Count; j++)
                    {
                        double dx = allPoints[i].X - allPoints[j].X;
                        double dy = allPoints[i].Y - allPoints[j].Y;
                        double dz = allPoints[i].Z - allPoints[j].Z;

                        double distance = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                        potentialDistances.Add(distance);
                    }
                }

                if (potentialDistances.Count == 0) continue;

                // مرتب سازی نزولی فاصله‌ها
                potentialDistances.Sort();
                potentialDistances.Reverse();

                // فاصله‌های بزرگ‌تر (عرض احتمالی)

                var width = potentialDistances[0];

                // فاصله‌های کوچک‌تر (عرض احتمالی)
                var depth = potentialDistances.Count > 1 ? potentialDistances[1] : width;

                // انتخاب کوچک‌ترین فاصله به عنوان عرض
                var w = Math.Min(width, depth);

                // With one distance, width and depth are equal and that distance is kept.
                potentialWidths.Add(w);
            }

            // Null when no face produced a distance, so GetExtrusion returns null for this brep.
            if (potentialWidths.Count == 0) return null;

            // انتخاب بزرگ‌ترین عرض پتانسیل
            var maxWidth = potentialWidths.Max();

            // ایجاد extrusion با مقادیر بهینه
            var extrusion = new IFCExtrudedAreaSolid
            {
                Id = facetedBrep.Id,

                Depth = maxWidth
            };

            return extrusion;
        }
        /// <summary>
        /// For each face, the distances between neighbouring corners are sorted in descending
        /// order and w is the smaller of the two largest, which equals the second largest. For a 3
        /// by 4 rectangle the sides are 4, 4, 3, 3, so w = 4. Across faces the largest w becomes
        /// the extrusion Depth.
        /// </summary>
        private IFCExtrudedAreaSolid ConvertFacetedBrepToExtrusion(IFCFacetedBrep facetedBrep)
        {
            // The shell is found by matching OuterBoundRef against closed shell Ids. A missing
            // shell returns null.
            var closedShell = _ifcData.ClosedShells
                .FirstOrDefault(cs => cs.Id == facetedBrep.OuterBoundRef);
            if (closedShell == null) return null;

            // مشخصات نقاط ابتدا و انتهای extrusion
            var potentialExtrusions = new List<(double width, IFCPoint start, IFCPoint end)>();

            // بررسی یال‌ها و نقاط برای تشخیص دقیق عرض
            foreach (var faceRef in closedShell.FaceRefs)
            {
                var face = _ifcData.Faces
                    .FirstOrDefault(f => f.Id == faceRef);
                if (face == null) continue;

                var outerBound = _ifcData.FaceOuterBounds
                    .FirstOrDefault(fob => fob.Id == face.BoundRef);
                if (outerBound == null) continue;

                var polyLoop = _ifcData.PolyLoops
                    .FirstOrDefault(pl => pl.Id == outerBound.PolyLoopRef);
                if (polyLoop == null) continue;

                // پیدا کردن همه نقاط
                var allPoints = new List<IFCPoint>();
                foreach (var pointRef in polyLoop.PointRefs)
                {
                    var point = _ifcData.Points
                        .FirstOrDefault(p => p.Id == pointRef);
                    if (point != null)
                        allPoints.Add(point);
                }

                // Faces whose loop resolves to fewer than two points add nothing; missing faces,
                // bounds or loops are skipped too.
                if (allPoints.Count < 2) continue;

                // محاسبه فاصله‌های دقیق بین نقاط
                var potentialDistances = new List<(double distance, IFCPoint p1, IFCPoint p2)>();
                // With two points the single pair counts once. With three points, the pairs (0,1),
                // (1,2) and the closing pair (0,2) give all three sides.
                for (int i = 0; i < allPoints.Count; i++)
                {
                    for (int j = i + 1; j < allPoints.Count; j++)
                    {
                        // Only neighbouring corners of the loop are paired, so every distance is
                        // a side of the face and never a diagonal.
                        if (j != i + 1 && !(i == 0 && j == allPoints.Count - 1)) continue;
                        double dx = allPoints[i].X - allPoints[j].X;
                        double dy = allPoints[i].Y - allPoints[j].Y;
                        double dz = allPoints[i].Z - allPoints[j].Z;

                        double distance = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                        potentialDistances.Add((distance, allPoints[i], allPoints[j]));
                    }
                }

                // Always false once two points exist, since the pair of points 0 and 1 is always a
                // neighbour pair.
                if (potentialDistances.Count == 0) continue;

                // مرتب سازی نزولی فاصله‌ها
                potentialDistances.Sort((a, b) => b.distance.CompareTo(a.distance));

                // محاسبه عرض و ارتفاع
                var first = potentialDistances[0];
                // With a single side, second repeats first and w is that side's length.
                var second = potentialDistances.Count > 1 ? potentialDistances[1] : first;
                var width = first.distance;
                var depth = second.distance;

                // انتخاب کوچک‌ترین فاصله به عنوان عرض
                var w = Math.Min(width, depth);

                // محل نقاط ابتدا و انتهای extrusion
                IFCPoint startPoint = null;
                // After the descending sort first.distance is never smaller than second.distance,
                // so the first branch runs only on a tie. Then the longest side supplies the
                // points; otherwise the second longest does. For sides 4, 4, 3, 3 both are 4 and
                // the first side's corners are used.
                IFCPoint endPoint = null;

                // تعیین ابتدا و انتهای extrusion باید با توجه به بعد ( width و height ) تعیین شود
                if (first.distance <= second.distance)
                {
                    startPoint = first.p1;
                    endPoint = first.p2;
                }
                else
                {
                    startPoint = second.p1;
                    endPoint = second.p2;
                }

                // Each face that yields a side contributes its w together with the corners of the
                // side it was measured on.
                potentialExtrusions.Add((w, startPoint, endPoint));
            }

            // Null when no face produced a side.
            if (potentialExtrusions.Count == 0) return null;

            // انتخاب extrusion با بزرگ‌ترین عرض پتانسیل
            var bestExtrusion = potentialExtrusions.OrderByDescending(f => f.width).First();

            // ایجاد extrusion با مقادیر بهینه
            var extrusion = new IFCExtrudedAreaSolid
            {
                Id = facetedBrep.Id,
                Depth = bestExtrusion.width,
                StartPoint = bestExtrusion.start,
                EndPoint = bestExtrusion.end
            };

            // The result reuses the brep's Id and sets only Depth, StartPoint and EndPoint;
            // SweptAreaRef and PositionRef stay unset, so no profile can be found through it.
            return extrusion;
        }


        /// <summary>
        /// Null when no product shape has this Id.
        /// </summary>
        private IFCProductDefinitionShape GetProductDefinitionShape(int id)
        {
            return _ifcData.ProductDefinitionShapes.FirstOrDefault(p => p.Id == id);
        }

        /// <summary>
        /// Null when no shape representation has this Id, including for reference 0 unless an item
        /// has that Id.
        /// </summary>
        private IFCShapeRepresentation GetShapeRepresentation(int representationRef)
        {
            return _ifcData.ShapeRepresentations.FirstOrDefault(s => s.Id == representationRef);
        }

        /// <summary>
        /// Returns the first item that is an extruded solid, following ItemsRef order.
        /// </summary>
        private IFCExtrudedAreaSolid GetExtrudedAreaSolid(List<int> itemsRefs)
        {
            // جستجو در آیتم‌های شکل برای یافتن extrusion
            foreach (var refId in itemsRefs)
            {
                var extrusion = _ifcData.ExtrudedAreaSolids.FirstOrDefault(e => e.Id == refId);
                if (extrusion != null)
                    return extrusion;
            }
            return null;
        }

        /// <summary>
        /// Returns null for an unknown Id and applies no default, unlike GetElementDirection and
        /// GetElementRefDirection.
        /// </summary>
        private IFCDirection GetDirection(int directionRef)
        {
            return _ifcData.Directions.FirstOrDefault(d => d.Id == directionRef);
        }

        /// <summary>
        /// Uses the placement's axis when AxisRef is set and resolves; otherwise the global Z axis.
        /// </summary>
        private IFCDirection GetElementDirection(IFCAxis2Placement3D placement)
        {
            IFCDirection axisDirection = null;
            if (placement.AxisRef != 0)
            {
                axisDirection = GetDirection(placement.AxisRef);
                if (axisDirection != null)
                {
                    return axisDirection;
                }
            }


            return new IFCDirection { X = 0, Y = 0, Z = 1 }; // جهت پیش‌فرض
        }
        /// <summary>
        /// Same pattern as GetElementDirection, but for the reference direction with the global X
        /// axis as default.
        /// </summary>
        private IFCDirection GetElementRefDirection(IFCAxis2Placement3D placement)
        {
            IFCDirection axisDirection = null;
            if (placement.RefDirectionRef != 0)
            {
                axisDirection = GetDirection(placement.RefDirectionRef);
                if (axisDirection != null)
                {
                    // Writes to the debug output only; the returned direction is the same either
                    // way.
                    System.Diagnostics.Debug.WriteLine($"Using RefDirectionRef: ({axisDirection.X}, {axisDirection.Y}, {axisDirection.Z})");
                    return axisDirection;
                }
            }

            System.Diagnostics.Debug.WriteLine("RefDirectionRef is 0, using default direction (1,0,0)");
            return new IFCDirection { X = 1, Y = 0, Z = 0 }; // جهت پیش‌فرض
        }

        /// <summary>
        /// Start plus direction times length, with no normalising. A direction of length 2
        /// therefore places the end at twice the given length.
        /// </summary>
        private StructuralPoint CalculateEndPoint(StructuralPoint start, IFCDirection direction, double length)
        {
            var x = start.X + direction.X * length;
            var y = start.Y + direction.Y * length;
            var z = start.Z + direction.Z * length;

            return new StructuralPoint { X = x, Y = y, Z = z };
        }

        /// <summary>
        /// Returns the first joint, in list order, whose X, Y and Z each differ from the point by
        /// less than glob.Point_Unit. This is a box test, not a distance test. Otherwise it appends
        /// a new joint.
        /// </summary>
        private int AddOrGetJoint(StructuralPoint point, StructuralModel model)
        {
            double Point_Unit = glob.Point_Unit;
            // بررسی جوینت‌های موجود
            var existingJoint = model.Joints.FirstOrDefault(j =>
                Math.Abs(j.X - point.X) < Point_Unit &&
                Math.Abs(j.Y - point.Y) < Point_Unit &&
                Math.Abs(j.Z - point.Z) < Point_Unit);

            // Because the search returns the first match, a point within tolerance of two joints
            // goes to the earlier one.
            if (existingJoint != null)
                return existingJoint.Index;

            // ایجاد جوینت جدید
            var joint = new StructuralJoint
            {
                Index = model.Joints.Count + 1,
                X = point.X,
                Y = point.Y,
                Z = point.Z
            };

            // Count + 1 continues the 1-based sequence begun in BuildJoints, since joints are only
            // ever appended.
            model.Joints.Add(joint);
            return joint.Index;
        }

        /// <summary>
        /// Straight-line distance in 3D; for (0,0,0) to (3,4,0) it is 5.
        /// </summary>
        private double CalculateLength(StructuralPoint start, StructuralPoint end)
        {
            var dx = end.X - start.X;
            var dy = end.Y - start.Y;
            var dz = end.Z - start.Z;

            return System.Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>
        /// Any change in height beyond glob.Point_Unit makes a Column, so a sloped brace that rises
        /// at all counts as a column and only members that are level within the tolerance are
        /// Beams.
        /// </summary>
        private ElementType DetermineElementType(StructuralPoint start, StructuralPoint end)
        {
            // تشخیص ساده بر اساس اختلاف مختصات Z
            if (Math.Abs(end.Z - start.Z) > glob.Point_Unit)
                return ElementType.Column;

            return ElementType.Beam;
        }

        /// <summary>
        /// Returns 0 when the placement, either direction, the origin or the extrusion is missing.
        /// Otherwise it returns an angle in whole degrees from 0 up to 360, computed by one rule
        /// for columns and another for other members.
        /// </summary>
        private double CalculateRotationAngle(IFCStructuralElement element, StructuralModel model)
        {
            double rotationAngle = 0;
            var localPlacement = GetLocalPlacement(element.ObjectPlacementRef);
            if (localPlacement == null) return 0;

            var placement = GetPlacement(localPlacement.RelativePlacementRef);
            if (placement == null) return 0;

            // Both directions are read without defaults, so an element lacking a RefDirection gets
            // angle 0 even if its axis resolves.
            var axisDir = GetDirection(placement.AxisRef);
            var refDir = GetDirection(placement.RefDirectionRef);
            if (axisDir == null || refDir == null) return 0;

            var originPoint = GetPoint(placement.LocationRef);
            if (originPoint == null) return 0;

            var extrusion = GetExtrusion(element.RepresentationRef);
            if (extrusion == null) return 0;

            var depth = extrusion.Depth;

            var XC = originPoint.X;
            var YC = originPoint.Y;
            var ZC = originPoint.Z;

            var XR1 = axisDir.X;
            var YR1 = axisDir.Y;
            var ZR1 = axisDir.Z;
            var XR2 = refDir.X;
            var YR2 = refDir.Y;
            var ZR2 = refDir.Z;

            var XR = XR1;
            var YR = YR1;
            var ZR = ZR1;

            var XC1 = 0.0;
            var YC1 = 0.0;
            var ZC1 = 0.0;
            var angl1 = 0.0;

            var angl = 0.0;
            var XPC = 0.0;
            var YPC = 0.0;
            var ZPC = 0.0;

            var isTeklaFile = IsTeklaFile();
            double angle2 = 0;


            // For columns only the plan angle of the reference direction counts.
            if (element is IFCColumn)
            {
                XR = 0;
                YR = 0;
                ZR = 1;

                // For example, refDir (1,0,0) gives 0 + 90 = 90, and refDir (0,1,0) gives 180.
                angle2 = Math.Atan2(YR2, XR2) * 180 / Math.PI + 90;

                // The Tekla convention drops the 90 degree offset, so refDir (1,0,0) gives 0.
                if (isTeklaFile == true)
                {
                    angle2 = Math.Atan2(YR2, XR2) * 180 / Math.PI;
                }







            }
            else
            {
                // Under the Tekla convention the reference direction is the member direction and
                // the axis is the offset. The other branch uses the reverse assignment.
                if (isTeklaFile == true)
                {
                    XR = XR2;
                    YR = YR2;
                    ZR = ZR2;
                    XC1 = XR1;
                    YC1 = YR1;
                    ZC1 = ZR1;
                }
                else
                {
                    XR = XR1;
                    YR = YR1;
                    ZR = ZR1;
                    XC1 = XR2;
                    YC1 = YR2;
                    ZC1 = ZR2;
                }

                // P is the far end of the member, origin plus member direction times the extrusion
                // depth.
                var XP = XC + XR * depth;
                var YP = YC + YR * depth;
                var ZP = ZC + ZR * depth;

                // C1 becomes the member midpoint shifted by the offset direction, while PC stays
                // the midpoint itself; their difference carries the orientation being measured.
                XC1 = (XC + XP) / 2 + XC1;
                YC1 = (YC + YP) / 2 + YC1;
                ZC1 = (ZC + ZP) / 2 + ZC1;

                XPC = (XC + XP) / 2;
                YPC = (YC + YP) / 2;
                ZPC = (ZC + ZP) / 2;
                // angl1 is the member's plan angle and angl its slope taken as asin of the
                // vertical component. Math.Asin gives NaN outside [-1, 1], so the direction must
                // be a unit vector.
                angl1 = Math.Atan2(YP - YC, XP - XC);
                angl = Math.Asin(ZR);

                // RotatePoint turns by minus the angle, so the first pair brings the member onto
                // the X axis in plan and the second pair removes its slope in the XZ plane. The Y
                // and Z offset of C1 from PC is then the section orientation.
                RotatePoint(ref XPC, ref YPC, XC, YC, angl1);
                RotatePoint(ref XC1, ref YC1, XC, YC, angl1);
                RotatePoint(ref XPC, ref ZPC, XC, ZC, angl);
                RotatePoint(ref XC1, ref ZC1, XC, ZC, angl);

                // Example: origin (0,0,0), axis (1,0,0), refDir (0,0,1), depth 4 gives PC (2,0,0)
                // and C1 (2,0,1). No rotation is needed, so atan2(1, 0) is 90 degrees. With refDir
                // (0,1,0) the result is 0.
                angle2 = Math.Atan2(ZC1 - ZPC, YC1 - YPC) * 180 / Math.PI;

                if (isTeklaFile == true)
                {
                    // Measures the opposite vector, from C1 to PC, and adds 90 degrees.
                    angle2 = Math.Atan2(ZPC - ZC1, YPC - YC1) * 180 / Math.PI;
                    angle2 = 90 + angle2;
                }
            }
            // Brings negative angles into range; -90 becomes 270, and exactly 360 becomes 0.
            if (angle2 < 0) angle2 += 360;
            if (angle2 == 360) angle2 = 0;

            // Math.Round uses banker's rounding by default, so 90.5 becomes 90 and 91.5 becomes
            // 92.
            rotationAngle = Math.Round(angle2, 0);


            return rotationAngle;
        }
        /// <summary>
        /// Rotates the point about the centre by minus the angle. For example, (1,0) around (0,0)
        /// with angle π/2 moves to (0,-1), so a positive angle turns clockwise.
        /// </summary>
        private void RotatePoint(ref double XR, ref double YR, double XC, double YC, double angle)
        {
            var cos = Math.Cos(angle);
            var sin = Math.Sin(angle);

            var newX = cos * (XR - XC) + sin * (YR - YC) + XC;
            var newY = -sin * (XR - XC) + cos * (YR - YC) + YC;

            XR = newX;
            YR = newY;
        }

        /// <summary>
        /// Only reports the constructor flag; nothing in the data is inspected.
        /// </summary>
        private bool IsTeklaFile()
        {
            return _isTekla;
        }

        /// <summary>
        /// Slabs are built before walls and both share model.ShellElements, so shell indices number
        /// all slabs first.
        /// </summary>
        private void BuildShellElements(StructuralModel model)
        {
            // ایجاد المان‌های صفحه (دال‌ها و دیوارها)
            BuildSlabs(model);
            BuildWalls(model);
        }

        /// <summary>
        /// Slabs that cannot be resolved yield null and are dropped without taking an index.
        /// </summary>
        private void BuildSlabs(StructuralModel model)
        {
            foreach (var slab in _ifcData.Slabs)
            {
                var shellElement = CreateShellElement(slab, model);
                if (shellElement != null)
                    model.ShellElements.Add(shellElement);
            }
        }
        /// <summary>
        /// Same as BuildSlabs; each shell is added at once because CreateShellElement numbers from
        /// ShellElements.Count.
        /// </summary>
        private void BuildWalls(StructuralModel model)
        {
            foreach (var wall in _ifcData.Walls)
            {
                var shellElement = CreateShellElement(wall, model);
                if (shellElement != null)
                    model.ShellElements.Add(shellElement);
            }
        }

        /// <summary>
        /// Builds one shell from the element's placement centre, its reference direction and the
        /// first representation's items. It returns null when the placement, centre point, product
        /// shape or representation is missing. A shell is still returned even when no corner joints
        /// could be made.
        /// </summary>
        private StructuralShellElement CreateShellElement(IFCStructuralElement element, StructuralModel model)
        {
            var localPlacement = GetLocalPlacement(element.ObjectPlacementRef);
            if (localPlacement == null) return null;

            var placement = GetPlacement(localPlacement.RelativePlacementRef);
            if (placement == null) return null;

            // استخراج نقطه مرکزی
            var centerPoint = GetPoint(placement.LocationRef);
            if (centerPoint == null) return null;

            // استخراج محور
            var axisDir = GetElementDirection(placement);
            // The plan rotation comes from this reference direction, which defaults to the X axis,
            // so angleZ is 0 when none is given.
            var refDir = GetElementRefDirection(placement);

            // ایجاد المان shell
            var shell = new StructuralShellElement
            {
                Index = model.ShellElements.Count + 1,
                Name = element.Name ?? $"{element.GetType().Name}_{element.Id}",
                Type = element is IFCSlab ? ShellType.Slab : ShellType.Wall
            };

            // بازیابی نمایش (ProductDefinitionShape)
            var productShape = _ifcData.ProductDefinitionShapes.FirstOrDefault(ps => ps.Id == element.RepresentationRef);
            // Index was taken from Count + 1 above, but nothing has been added yet, so an early
            // return here reserves no index.
            if (productShape == null) return null;

            // Only the single RepresentationRef is read here, unlike GetExtrusion, which also
            // walks the RepresentationRefs list.
            var shapeRep = _ifcData.ShapeRepresentations.FirstOrDefault(sr => sr.Id == productShape.RepresentationRef);
            if (shapeRep == null) return null;

            // متغیرهای ابعاد
            double depth = 0;
            double width = 0;
            double height = 0;
            List<StructuralPoint> sweptAreaPolygon = new List<StructuralPoint>();

            // بررسی نوع نمایش
            foreach (var itemRef in shapeRep.ItemsRef)
            {
                // بررسی extrusion
                var extrusion = _ifcData.ExtrudedAreaSolids.FirstOrDefault(e => e.Id == itemRef);
                // Each extrusion item overwrites depth, and any matching polyline points are
                // appended, so with several items the last one's values win.
                if (extrusion != null)
                {
                    depth = extrusion.Depth;

                    // بازیابی section برای استخراج ابعاد
                    var section = _parsedSections.FirstOrDefault(s => s.Id == extrusion.SweptAreaRef);
                    // For a wall, the profile's Width is the length along the wall and its Depth
                    // becomes the thickness. For a slab, the extrusion depth is the thickness.
                    // Both stay 0 if the profile is not among the parsed sections.
                    if (section != null)
                    {
                        if (element is IFCWall)
                        {
                            width = section.Width;
                            height = section.Depth;
                        }
                        else if (element is IFCSlab)
                        {
                            height = depth;
                        }
                    }

                    // بازیابی Polyline برای استخراج نقاط SweptArea
                    var sweptAreaPolyline = _ifcData.PolylineSections.FirstOrDefault(ps => ps.Id == extrusion.SweptAreaRef);
                    // Polyline points are taken in the profile's own coordinates; the slab branch
                    // below rotates and moves them.
                    if (sweptAreaPolyline != null && sweptAreaPolyline.Points.Count > 0)
                    {
                        foreach (var ifcPoint in sweptAreaPolyline.Points)
                        {
                            var structPoint = new StructuralPoint
                            {
                                X = ifcPoint.X,
                                Y = ifcPoint.Y,
                                Z = ifcPoint.Z
                            };
                            sweptAreaPolygon.Add(structPoint);
                        }
                    }
                }

                // بررسی FacetedBrep (بدون extrusion)
                var brep = _ifcData.FacetedBreps.FirstOrDefault(f => f.Id == itemRef);
                // A brep item replaces the polygon collected so far instead of adding to it.
                if (brep != null)
                {
                    // استخراج polygon از brep
                    sweptAreaPolygon = GetPolygonFromFacetedBrep(brep);
                }
            }

            // دریافت الگوی مختصات محلی
            var extrusion2 = _ifcData.ExtrudedAreaSolids.FirstOrDefault();
            double positionX = 0, positionY = 0, positionZ = 0;

            if (extrusion2 != null && extrusion2.PositionRef != 0)
            {
                var positionPlacement = GetPlacement(extrusion2.PositionRef);
                if (positionPlacement != null)
                {
                    var pointX0 = GetPoint(positionPlacement.LocationRef);
                    if (pointX0 != null)
                    {
                        positionX = pointX0.X;
                        positionY = pointX0.Y;
                        positionZ = pointX0.Z;
                    }
                }
            }

            // استخراج مقادیر محور
            double axisX = axisDir.X;
            double axisY = axisDir.Y;
            double axisZ = axisDir.Z;

            // محاسبه Rotation
            double refX = refDir.X;
            // The plan angle is atan2 of the reference direction's Y and X, and the Z component is
            // not used. For refDir (0,1,0) the angle is 90 degrees.
            double refY = refDir.Y;

            // محاسبه زاویه در صفحه XY
            double angleZ = Math.Atan2(refY, refX);


            // محاسبه نقاط اصلی برای المان
            if (element is IFCWall)
            {
                // محاسبه نقاط ابتدا و انتهای wall
                if (width == 0 && sweptAreaPolygon.Count > 0)
                {
                    // Fallback: the polygon's extents along X and Y are read as width and
                    // thickness.
                    width = sweptAreaPolygon.Max(p => p.X) - sweptAreaPolygon.Min(p => p.X);
                    height = sweptAreaPolygon.Max(p => p.Y) - sweptAreaPolygon.Min(p => p.Y);
                }

                // A wall whose width stays 0 gets no joints and no thickness, yet is still
                // returned.
                if (width > 0)
                {
                    // ایجاد نقاط بر اساس جهت axis و دوران
                    var point1 = new StructuralPoint
                    {
                        X = centerPoint.X - (width * Math.Cos(angleZ) / 2),
                        Y = centerPoint.Y - (width * Math.Sin(angleZ) / 2),
                        Z = centerPoint.Z + 0
                    };

                    // The centre is treated as the midpoint of the wall's base. For centre
                    // (0,0,0), angle 0, width 6 and depth 3, the corners are (-3,0,0), (3,0,0),
                    // (3,0,3) and (-3,0,3).
                    var point2 = new StructuralPoint
                    {
                        X = centerPoint.X + (width * Math.Cos(angleZ) / 2),
                        Y = centerPoint.Y + (width * Math.Sin(angleZ) / 2),
                        Z = centerPoint.Z + 0
                    };

                    // ایجاد نقاط فوقانی
                    var point3 = new StructuralPoint
                    {
                        X = point1.X,
                        Y = point1.Y,
                        Z = point1.Z + depth
                    };

                    var point4 = new StructuralPoint
                    {
                        X = point2.X,
                        Y = point2.Y,
                        Z = point2.Z + depth
                    };

                    // افزودن نقاط به المان shell
                    shell.JointIndices.Add(AddOrGetJoint(point1, model));
                    // The corners go bottom-left, bottom-right, top-right, top-left, and joint 1
                    // is added again. A wall therefore always has five entries with the last equal
                    // to the first.
                    shell.JointIndices.Add(AddOrGetJoint(point2, model));
                    shell.JointIndices.Add(AddOrGetJoint(point4, model));
                    shell.JointIndices.Add(AddOrGetJoint(point3, model));
                    shell.JointIndices.Add(AddOrGetJoint(point1, model)); // بستن حلقه

                    // Thickness comes from the section's Depth or, in the fallback, from the
                    // polygon's Y extent.
                    shell.Thickness = height;
                }
            }
            else if (element is IFCSlab)
            {
                // Slab points are not closed by repeating the first joint; the loop keeps only the
                // points the polygon has.
                foreach (var point in sweptAreaPolygon)
                {
                    // تبدیل نقاط با توجه به دوران در صفحه XY
                    var transformedX = centerPoint.X + (point.X * Math.Cos(angleZ) - point.Y * Math.Sin(angleZ));
                    // Each point is rotated by angleZ about the profile origin and then moved to
                    // the centre, while its own Z is dropped. At 90 degrees, (2,0) lands at centre
                    // plus (0,2).
                    var transformedY = centerPoint.Y + (point.X * Math.Sin(angleZ) + point.Y * Math.Cos(angleZ));
                    var transformedZ = centerPoint.Z;

                    var newPoint = new StructuralPoint
                    {
                        X = transformedX,
                        Y = transformedY,
                        Z = transformedZ
                    };

                    shell.JointIndices.Add(AddOrGetJoint(newPoint, model));
                }

                // The extrusion depth, or 0 when the slab's profile was not found among the parsed
                // sections.
                shell.Thickness = height;
            }

            // انتساب متریال
            if (!string.IsNullOrEmpty(element.MaterialName) &&
                _materialNameToIndex.ContainsKey(element.MaterialName))
            {
                // Set only when the material name is in the table, as for frames.
                shell.MaterialName = element.MaterialName;
                shell.MaterialIndex = _materialNameToIndex[element.MaterialName];
            }

            // The caller adds the shell; its Index assumes that happens before the next shell is
            // created.
            return shell;
        }


        /// <summary>
        /// Returns the points of the first face whose bound and loop both resolve, or an empty list
        /// when the shell is missing. The break after that face ends the search even if none of its
        /// points resolved.
        /// </summary>
        private List<StructuralPoint> GetPolygonFromFacetedBrep(IFCFacetedBrep facetedBrep)
        {
            var polygon = new List<StructuralPoint>();

            // بازیابی shell
            var closedShell = _ifcData.ClosedShells.FirstOrDefault(cs => cs.Id == facetedBrep.OuterBoundRef);
            if (closedShell == null) return polygon;

            // استخراج نقاط از اولین face معتبر
            foreach (var faceRef in closedShell.FaceRefs)
            {
                var face = _ifcData.Faces.FirstOrDefault(f => f.Id == faceRef);
                if (face == null) continue;

                var outerBound = _ifcData.FaceOuterBounds.FirstOrDefault(fob => fob.Id == face.BoundRef);
                if (outerBound == null) continue;

                var polyLoop = _ifcData.PolyLoops.FirstOrDefault(pl => pl.Id == outerBound.PolyLoopRef);
                if (polyLoop == null) continue;

                // محاسبه نقاط face
                foreach (var pointRef in polyLoop.PointRefs)
                {
                    var point = _ifcData.Points.FirstOrDefault(p => p.Id == pointRef);
                    if (point != null)
                    {
                        // Points are copied in loop order, so the polygon keeps the face's
                        // winding.
                        polygon.Add(new StructuralPoint { X = point.X, Y = point.Y, Z = point.Z });
                    }
                }

                // برای slab معمولاً فقط نیاز به top face هستیم
                break;
            }

            return polygon;
        }

        /// <summary>
        /// Stories are renumbered from 1 in rising elevation, the lowest one is marked as base, and
        /// each story's height is its rise over the one below.
        /// </summary>
        private void BuildStories(StructuralModel model)
        {
            // OrderBy is stable, so stories with equal elevations keep their input order and the
            // later one gets height 0.
            var sortedStories = _ifcData.Stories.OrderBy(s => s.Elevation).ToList();

            for (int i = 0; i < sortedStories.Count; i++)
            {
                var story = new StructuralStory
                {
                    Index = i + 1,
                    IsBase = (i == 0),
                    Name = sortedStories[i].Name,
                    Elevation = sortedStories[i].Elevation
                };

                // The base story's height is left unset. For elevations 0, 3.2 and 6.4 the upper
                // two get 3.2 each.
                if (i > 0)
                {
                    story.Height = story.Elevation - sortedStories[i - 1].Elevation;
                }

                model.Stories.Add(story);
            }
        }
    }
}
