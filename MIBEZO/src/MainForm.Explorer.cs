using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// What the project explorer asks for: its tags (action:, planstory:, elev:, view3d:,
    /// sheet:, frame:, shell:, joint:, section:, ...) go to the forms and commands that serve
    /// them, and the Define dialogs of the model's collections (materials, sections, load
    /// patterns, ...) that the explorer and the Define menu open.
    /// </summary>
    public partial class MainForm
    {
        /// <summary>Hands the explorer's requests on; called once after the explorer is created.</summary>
        void HookProjectExplorer()
        {
            projectExplorer.ActionRequested += (s, tag) => RunExplorerAction(tag);
            projectExplorer.SelectRequested += (s, tag) => SelectFromExplorer(tag);
            projectExplorer.DeleteRequested += (s, tag) => DeleteFromExplorer(tag);
            projectExplorer.ShowTablesRequested += (s, e) => ShowMenuWindow("ResultsTablesForm", () => new ResultsTablesForm());
        }

        /// <summary>The explorer tree and the views show the model again after a change.</summary>
        void RefreshExplorerAndViews()
        {
            projectExplorer?.RefreshExplorer();
            FillSellectedList();
            RefreshView();
        }

        /// <summary>"frame:12:3" → 12; 0 when the tag carries no number.</summary>
        static int TagNumber(string tag)
        {
            string[] parts = tag.Split(':');
            int n;
            return parts.Length > 1 && int.TryParse(parts[1], out n) ? n : 0;
        }

        /// <summary>Double click or Properties on an explorer node.</summary>
        public void RunExplorerAction(string tag)
        {
            if (string.IsNullOrEmpty(tag)) return;
            int n = TagNumber(tag);
            string kind = tag.Substring(0, tag.IndexOf(':') + 1);
            switch (kind)
            {
                case "action:": RunExplorerCommand(tag.Substring(7)); return;
                // With the Rendered 3D View active, stories, elevations and Full 3D View cut that view.
                case "planstory:": if (n > 0 && !(GlExplorerSectionNav.IsOpenGlViewActive() && GlExplorerSectionNav.TryApplyStoryTopSection(n))) ActivateOrShowPlanStory(n); return;
                case "elev:":
                    {
                        string[] parts = tag.Split(':');
                        int gl = 0;
                        if (parts.Length > 2) int.TryParse(parts[2], out gl);
                        if (n > 0 && !(GlExplorerSectionNav.IsOpenGlViewActive() && GlExplorerSectionNav.TryApplyElevationSection(n, gl))) ActivateExistingOrOpenElevation(n, gl);
                        return;
                    }
                case "view3d:":
                    {
                        if (GlExplorerSectionNav.IsOpenGlViewActive() && GlExplorerSectionNav.TryApplyFull3DView()) return;
                        var vp = FindDocumentViewport(s => s.Kind == ViewKind.View3D);
                        if (vp == null || !SelectDocumentViewport(vp)) OpenDocumentView(ViewKind.View3D);
                        return;
                    }
                case "sheet:":
                    {
                        Guid id;
                        if (Guid.TryParseExact(tag.Substring(6), "N", out id)) OpenSheetDocument(id);
                        return;
                    }
                case "frame:":
                    if (n > 0)
                        ShowElementDraftDialog(UiLang.T("Frame Assignments", "إسنادات الإطار", "Назначения стержня"), n,
                            f => new FrameAssignmentsPropertyModel(f), m => ((FrameAssignmentsPropertyModel)m).ApplyToModel());
                    projectExplorer?.RefreshExplorer();
                    return;
                case "shell:":
                    if (n > 0)
                        ShowElementDraftDialog(UiLang.T("Shell Assignments", "إسنادات القشرية", "Назначения оболочки"), n,
                            s => new ShellAssignmentsPropertyModel(s), m => ((ShellAssignmentsPropertyModel)m).ApplyToModel());
                    projectExplorer?.RefreshExplorer();
                    return;
                case "joint:":
                    if (n < 1) return;
                    Joint.SelectedforProp = n;
                    ShowMenuDialog(() => new JointInformationForm());
                    return;
                case "jaez:": if (n > 0) OpenBeamDetailingTabForJaez(n); return;
                case "aamood:": if (n > 0) OpenColumnDetailingTabForAamood(n); return;
                case "footingsec:": ShowMenuDialog(() => { var f = new FootingPropertiesForm(); f.Shown += (s, e) => f.SelectAndShowProperties(n); return f; }); return;
                case "aspring:": ShowMenuDialog(() => { var f = new AreaSpringPropertiesForm(); f.Shown += (s, e) => f.SelectAndShowProperties(n); return f; }); return;
                case "massSource:": ShowDefineList(CreateDefineList("massSources")); return;
            }
            // A property node: the property grid of that one item.
            object item = ExplorerItem(kind, n);
            if (item != null)
                EditInModel(() =>
                {
                    using (var form = new SectionPropertyGridForm(UiLang.T("Properties", "الخصائص", "Свойства"), item))
                    {
                        if (form.ShowDialog(this) != DialogResult.OK) return false;
                        if (item is StructuralSection) SetFrameSectionProperties((StructuralSection)item);
                        return true;
                    }
                });
        }

        /// <summary>The stored item of a property tag (material:, section:, slabsec:, ...), or null.</summary>
        static object ExplorerItem(string kind, int n)
        {
            switch (kind)
            {
                case "material:": { StructuralMaterial m; return MaterialStoreAccess.TryGetMaterial(n, out m) ? m : null; }
                case "section:": { StructuralSection s; return SectionStoreAccess.TryGetSection(n, out s) ? s : null; }
                case "slabsec:": { StructuralSlab s; return SlabStoreAccess.TryGetSlab(n, out s) ? s : null; }
                case "wallsec:": { StructuralWall w; return WallStoreAccess.TryGetWall(n, out w) ? w : null; }
                case "pspring:": { StructuralPointSpring p; return SpringStoreAccess.TryGetPointSpring(n, out p) ? p : null; }
                case "lspring:": { StructuralLineSpring l; return SpringStoreAccess.TryGetLineSpring(n, out l) ? l : null; }
                case "loadPattern:": { StructuralLoadPattern p; return LoadsStoreAccess.TryGetLoadPattern(n, out p) ? p : null; }
                case "loadCombo:": { StructuralLoadCombination c; return LoadsStoreAccess.TryGetLoadCombination(n, out c) ? c : null; }
            }
            return null;
        }

        /// <summary>The explorer's action nodes ("action:materials", ...).</summary>
        void RunExplorerCommand(string action)
        {
            switch (action)
            {
                case "projectInfo": ShowMenuDialog(() => new ProjectInformationForm()); return;
                case "designPrefs": ShowMenuDialog(() => new FramPreferencesFrame()); return;
                case "stories": AddStoryCommand(); return;
                case "grids": ShowMenuDialog(() => new GridSystemsForm()); return;
                case "groups": ShowMenuDialog(() => new Define_Groups()); return;
                case "functions": ShowMenuDialog(() => new DefineRsponseSpectrumFunctionForm()); return;
                case "loadCases":
                case "modalCases": ShowMenuDialog(() => new DefineLoadCasesPropertiesForm()); return;
                case "footingSections": ShowMenuDialog(() => new FootingPropertiesForm()); return;
                case "areaSprings": ShowMenuDialog(() => new AreaSpringPropertiesForm()); return;
                case "newSheet": NewDrawingSheet(); return;
                case "beamGroups": AmsDraw.OrderBeams(); RefreshExplorerAndViews(); return;
                case "columnGroups": AmsDraw.OrderColumns(); RefreshExplorerAndViews(); return;
            }
            DefineListForm list = CreateDefineList(action);
            if (list != null) ShowDefineList(list);
        }

        /// <summary>A single click on an element node selects that element alone.</summary>
        public void SelectFromExplorer(string tag)
        {
            if (string.IsNullOrEmpty(tag)) return;
            int n = TagNumber(tag);
            if (n < 1) return;
            bool frame = tag.StartsWith("frame:", StringComparison.Ordinal);
            bool shell = tag.StartsWith("shell:", StringComparison.Ordinal);
            bool joint = tag.StartsWith("joint:", StringComparison.Ordinal);
            if (!frame && !shell && !joint) return;
            SellectStructur(0);
            if (frame && n <= StructuralModelAnalysisBridge.GetFrameCount()) StructuralModelAnalysisBridge.SetFrameSelected(n, 1);
            if (shell && n <= StructuralModelAnalysisBridge.GetShellCount()) StructuralModelAnalysisBridge.SetShellSelected(n, 1);
            if (joint && n <= StructuralModelAnalysisBridge.GetJointCount()) StructuralModelAnalysisBridge.SetSelected(n, 1);
            FillSellectedList();
            RefreshView();
            DocumentViewService.RefreshAuthoringViewsAfterGlSelection();
        }

        /// <summary>Delete on an explorer node: the element, or the section when nothing uses it.</summary>
        public void DeleteFromExplorer(string tag)
        {
            if (string.IsNullOrEmpty(tag)) return;
            int n = TagNumber(tag);
            if (n < 1) return;
            string kind = tag.Substring(0, tag.IndexOf(':') + 1);
            if (kind == "footingsec:")
            {
                // The footing list deletes the section and applies at once; one in use, or the last one, stays.
                bool deleted = false;
                ShowMenuDialog(() => { var f = new FootingPropertiesForm(); f.Shown += (s, e) => { deleted = f.TryDeleteSection(n); if (!deleted) f.Close(); }; return f; });
                if (!deleted)
                    UiLang.MsgError("The footing section is assigned to footings, or it is the only one, and cannot be deleted.",
                        "مقطع الأساس مسند إلى أساسات، أو هو الوحيد، ولا يمكن حذفه.",
                        "Сечение фундамента назначено фундаментам или является единственным и не может быть удалено.");
                return;
            }
            if (kind == "frame:" || kind == "shell:")
            {
                // The element alone is selected and Edit > Delete removes it.
                SelectFromExplorer(tag);
                DeleteSelectedMembers();
                projectExplorer?.RefreshExplorer();
                return;
            }
            string error;
            switch (kind)
            {
                case "section:": error = DeleteFrameSection(n); break;
                case "slabsec:": error = DeleteShellSection(n, 1); break;
                case "wallsec:": error = DeleteShellSection(n, 2); break;
                case "stairsec:": error = DeleteStairSection(n); break;
                default: return;
            }
            if (error != null)
            {
                UiLang.MsgError(error, error, error);
                return;
            }
            Myglobals.TheFileIsChanged = 1;
            MakeTempFiles(true);
            RefreshExplorerAndViews();
        }

        // ---- Deleting sections ----

        /// <summary>
        /// Removes item <paramref name="index"/> when no reference points at it; the references
        /// above it move down one place. The reason when it is in use, otherwise null.
        /// </summary>
        static string DeleteUnused(int index, int refCount, Func<int, int> getRef, Action<int, int> setRef, Action remove)
        {
            for (int i = 1; i <= refCount; i++)
                if (getRef(i) == index)
                    return UiLang.T("It is assigned to elements of the model and cannot be deleted.",
                        "إنه مسند إلى عناصر في النموذج ولا يمكن حذفه.",
                        "Он назначен элементам модели и не может быть удалён.");
            remove();
            var deleted = new[] { index };
            for (int i = 1; i <= refCount; i++)
            {
                int r = getRef(i);
                int moved = FrameSectionDeleteMath.RemapIndexAfterDeletes(r, deleted);
                if (moved != r) setRef(i, moved);
            }
            return null;
        }

        static string DeleteFrameSection(int index)
        {
            if (index > Section.Number) return null;
            return DeleteUnused(index, StructuralModelAnalysisBridge.GetFrameCount(),
                StructuralModelAnalysisBridge.GetFrameSection, StructuralModelAnalysisBridge.SetFrameSection,
                () =>
                {
                    StructuralModelStore.Instance.Model.Sections.RemoveAt(index);
                    Section.SelectedToDraw = DrawIndexAfterDelete(Section.SelectedToDraw, index, Section.Number);
                });
        }

        /// <summary>The section a draw tool uses after <paramref name="deleted"/> went: the same one, or the first.</summary>
        static int DrawIndexAfterDelete(int current, int deleted, int remaining)
        {
            int moved = FrameSectionDeleteMath.RemapIndexAfterDeletes(current, new[] { deleted });
            return moved > 0 ? moved : Math.Min(1, remaining);
        }

        /// <summary>Slab (shell type 1), wall (2) or footing (4) sections, referenced by the shells of that type.</summary>
        static string DeleteShellSection(int index, int shellType)
        {
            int count = shellType == 1 ? Slab.Number : shellType == 2 ? Wall.Number : Footing.Number;
            if (index > count) return null;
            return DeleteUnused(index, StructuralModelAnalysisBridge.GetShellCount(),
                s => StructuralModelAnalysisBridge.GetShellType(s) == shellType ? StructuralModelAnalysisBridge.GetShellSection(s) : 0,
                StructuralModelAnalysisBridge.SetShellSection,
                () =>
                {
                    if (shellType == 1)
                    {
                        StructuralModelStore.Instance.Model.Slabs.RemoveAt(index);
                        Slab.Number = count - 1;
                        Slab.SelectedToDraw = DrawIndexAfterDelete(Slab.SelectedToDraw, index, count - 1);
                    }
                    else if (shellType == 2)
                    {
                        StructuralModelStore.Instance.Model.Walls.RemoveAt(index);
                        Wall.Number = count - 1;
                        Wall.SelectedToDraw = DrawIndexAfterDelete(Wall.SelectedToDraw, index, count - 1);
                    }
                    else
                    {
                        StructuralModelStore.Instance.Model.Footings.RemoveAt(index);
                        Footing.Number = count - 1;
                        Footing.SelectedToDraw = DrawIndexAfterDelete(Footing.SelectedToDraw, index, count - 1);
                    }
                });
        }

        static string DeleteStairSection(int index)
        {
            if (index > StairSection.Number) return null;
            var stairs = StructuralModelStore.Instance.Model.Stairs;
            return DeleteUnused(index, stairs.Count,
                i => stairs[i] != null ? stairs[i].Section : 0,
                (i, v) => stairs[i].Section = v,
                () =>
                {
                    StructuralModelStore.Instance.Model.StairSections.RemoveAt(index);
                    StairSection.SelectedToDraw = DrawIndexAfterDelete(StairSection.SelectedToDraw, index, StairSection.Number);
                });
        }

        // ---- Define dialogs of the model's collections ----

        /// <summary>
        /// Shows a Define list dialog. The model is copied first and put back when the dialog
        /// ends with Cancel after a change; OK after a change is one undo step.
        /// </summary>
        public void ShowDefineList(DefineListForm list)
        {
            if (list == null) return;
            EditInModel(() =>
            {
                using (list)
                    return list.ShowDialog(this) == DialogResult.OK || !list.Changed;
            });
        }

        /// <summary>
        /// Runs an edit of the model that returns false when it was cancelled; the model is then
        /// put back from a copy written before the edit.
        /// </summary>
        void EditInModel(Func<bool> edit)
        {
            string copy = Path.Combine(UndoFolder, "define_" + Guid.NewGuid().ToString("N") + ".tmp");
            int changedBefore = Myglobals.TheFileIsChanged;
            // Reading the copy back resets the section the frame tool and the Section Designer
            // take, as opening a file does: it is put back too.
            int toDrawBefore = Section.SelectedToDraw;
            bool saved = WriteModelSnapshot(copy);
            try
            {
                if (edit())
                {
                    Myglobals.TheFileIsChanged = 1;
                    MakeTempFiles(true);
                }
                else if (saved)
                {
                    ReadModelSnapshot(copy);
                    Section.SelectedToDraw = toDrawBefore;
                    SetIDValues();
                    SetIDValuesE();
                    Myglobals.TheFileIsChanged = changedBefore;
                }
            }
            finally
            {
                try { File.Delete(copy); } catch { }
            }
            RefreshExplorerAndViews();
        }

        /// <summary>
        /// The Define list dialog of one collection, by the explorer's action name
        /// ("materials", "frameSections", "slabSections", "wallSections", "stairSections",
        /// "loadPatterns", "loadCombos", "massSources", "pointSprings", "lineSprings",
        /// "diaphragms"); null for another name.
        /// </summary>
        public DefineListForm CreateDefineList(string action)
        {
            StructuralModel model = StructuralModelStore.Instance.Model;
            switch (action)
            {
                case "materials":
                    return NamedList(UiLang.T("Define Materials", "تعريف المواد", "Определить материалы"),
                        model.Materials, () => Material.Number, m => m.Name, (m, v) => m.Name = v, "MAT",
                        () => new StructuralMaterial(), n => { }, null);
                case "frameSections":
                    DefineListForm sections = NamedList(UiLang.T("Define Frame Sections", "تعريف مقاطع الإطار", "Определить сечения рам"),
                        model.Sections, () => Section.Number, s => s.Name, (s, v) => s.Label = v, "FSEC",
                        () => new StructuralSection(), n => { }, DeleteFrameSection);
                    sections.ItemStored = s => SetFrameSectionProperties((StructuralSection)s);
                    return sections;
                case "slabSections":
                    return NamedList(UiLang.T("Define Slab Sections", "تعريف مقاطع البلاطات", "Определить сечения плит"),
                        model.Slabs, () => Slab.Number, s => s.Name, (s, v) => s.Name = v, "SLAB",
                        () => new StructuralSlab(), n => Slab.Number = n, i => DeleteShellSection(i, 1));
                case "wallSections":
                    return NamedList(UiLang.T("Define Wall Sections", "تعريف مقاطع الجدران", "Определить сечения стен"),
                        model.Walls, () => Wall.Number, w => w.Name, (w, v) => w.Name = v, "WALL",
                        () => new StructuralWall(), n => Wall.Number = n, i => DeleteShellSection(i, 2));
                case "stairSections":
                    // Stair sections keep their values in fields, which the property grid does not
                    // show, so they are listed and deleted here but not added or modified.
                    return new DefineListForm(UiLang.T("Define Stair Sections", "تعريف مقاطع الأدراج", "Определить сечения лестниц"),
                        () =>
                        {
                            var names = new List<string>();
                            for (int i = 1; i <= StairSection.Number; i++)
                                names.Add(model.StairSections[i].LABEL);
                            return names;
                        },
                        i => null, null, null, DeleteStairSection);
                case "pointSprings":
                    return NamedList(UiLang.T("Define Point Springs", "تعريف النوابض النقطية", "Определить точечные пружины"),
                        model.PointSprings, () => PointSpring.Number, p => p.Name, (p, v) => p.Name = v, "PSPR",
                        () => new StructuralPointSpring(), n => PointSpring.Number = n, null);
                case "lineSprings":
                    return NamedList(UiLang.T("Define Line Springs", "تعريف النوابض الخطية", "Определить линейные пружины"),
                        model.LineSprings, () => LineSpring.Number, l => l.Name, (l, v) => l.Name = v, "LSPR",
                        () => new StructuralLineSpring(), n => LineSpring.Number = n, null);
                case "loadCombos":
                    return NamedList(UiLang.T("Define Load Combos", "تعريف تركيبات الأحمال", "Определить комбинации нагрузок"),
                        model.LoadCombinations, () => LoadsCombination.Number, c => c.Name, (c, v) => c.Name = v, "COMB",
                        () => new StructuralLoadCombination(), n => LoadsCombination.Number = n, null);
                case "loadPatterns":
                    return LoadPatternList();
                case "massSources":
                    return new DefineListForm(UiLang.T("Define Mass Sources", "تعريف مصادر الكتلة", "Определить источники массы"),
                        () => new List<string> { string.IsNullOrWhiteSpace(MassSource.Name) ? "MsSrc1" : MassSource.Name },
                        i => i == 1 ? AnalysisSettingsStoreAccess.MassSourceSettings : null, null, null, null);
                case "diaphragms":
                    // Joints and seismic loads refer to diaphragms by index, so they are added
                    // and modified here but not deleted.
                    return new DefineListForm(UiLang.T("Define Diaphragms", "تعريف الديافرامات", "Определить диафрагмы"),
                        () =>
                        {
                            var names = new List<string>();
                            for (int i = 1; i <= Diaphragms.Number; i++)
                                names.Add(Diaphragms.Name[i]);
                            return names;
                        },
                        i => i >= 1 && i <= Diaphragms.Number ? new Diaphragms.Item(i) : null,
                        () => new Diaphragms.Item(0) { Name = "D" + (Diaphragms.Number + 1) },
                        draft =>
                        {
                            var d = (Diaphragms.Item)draft;
                            string error = NameError(d.Name, Diaphragms.Number, i => Diaphragms.Name[i]);
                            if (error != null) return error;
                            Diaphragms.Number++;
                            Diaphragms.Name[Diaphragms.Number] = d.Name.Trim();
                            Diaphragms.Rigid[Diaphragms.Number] = d.Rigid;
                            return null;
                        },
                        null);
            }
            return null;
        }

        /// <summary>
        /// A list over one store collection whose items carry a name. A new item needs a name of
        /// its own (not blank, not taken); it goes at the end and <paramref name="setCount"/>
        /// brings the collection's counter to the new count.
        /// </summary>
        static DefineListForm NamedList<T>(string title, IndexedEntityCollection<T> items, Func<int> count,
            Func<T, string> name, Action<T, string> setName, string prefix, Func<T> create, Action<int> setCount,
            Func<int, string> delete) where T : class, IStructuralEntity
        {
            return new DefineListForm(title,
                () =>
                {
                    var names = new List<string>();
                    for (int i = 1; i <= count(); i++)
                    {
                        T e;
                        names.Add(items.TryGet(i, out e) ? name(e) : "");
                    }
                    return names;
                },
                i => { T e; return items.TryGet(i, out e) ? e : null; },
                () =>
                {
                    T draft = create();
                    setName(draft, prefix + (count() + 1));
                    return draft;
                },
                draft =>
                {
                    T e = (T)draft;
                    string error = NameError(name(e), count(), i => { T other; return items.TryGet(i, out other) ? name(other) : null; });
                    if (error != null) return error;
                    setName(e, name(e).Trim());
                    // Pads the counter's slots first, so the new item is the one after them.
                    int next = count() + 1;
                    while (items.Count >= next) items.RemoveAt(items.Count);
                    e.Index = 0;
                    items.Add(e);
                    setCount(next);
                    StructuralModelStore.Instance.MarkDirty();
                    return null;
                },
                delete);
        }

        /// <summary>The reason a new name is refused (blank or already used), otherwise null.</summary>
        static string NameError(string name, int count, Func<int, string> nameAt)
        {
            if (string.IsNullOrWhiteSpace(name))
                return UiLang.T("Enter a name.", "أدخل اسماً.", "Введите имя.");
            for (int i = 1; i <= count; i++)
                if (string.Equals((nameAt(i) ?? "").Trim(), name.Trim(), StringComparison.OrdinalIgnoreCase))
                    return UiLang.T("The name \"" + name.Trim() + "\" is already used.", "الاسم \"" + name.Trim() + "\" مستخدم.", "Имя \"" + name.Trim() + "\" уже используется.");
            return null;
        }

        /// <summary>
        /// Load patterns: a new pattern goes in through the add-in API, which also gives it the
        /// linear load case of the same name. Modify Lateral Load opens the quake loading dialog
        /// of a seismic pattern.
        /// </summary>
        DefineListForm LoadPatternList()
        {
            var list = new DefineListForm(UiLang.T("Define Load Patterns", "تعريف نماذج الحمولات", "Определить виды нагрузок"),
                () =>
                {
                    var names = new List<string>();
                    for (int i = 1; i <= Loads.Number; i++)
                        names.Add(LoadsStoreAccess.EnsureLoadPattern(i).Name);
                    return names;
                },
                i => i >= 1 && i <= Loads.Number ? LoadsStoreAccess.EnsureLoadPattern(i) : null,
                () => new StructuralLoadPattern { Name = "LP" + (Loads.Number + 1), Type = "Live" },
                draft =>
                {
                    var p = (StructuralLoadPattern)draft;
                    string error = NameError(p.Name, Loads.Number, i => LoadsStoreAccess.EnsureLoadPattern(i).Name);
                    if (error != null) return error;
                    addInManager.Api.EnsureLoadPattern(p.Name, p.Type, p.SelfWeight);
                    return null;
                },
                null);
            list.AddItemButton(UiLang.T("Modify Lateral Load...", "تعديل الحمولة الجانبية...", "Изменить боковую нагрузку..."),
                i => LoadsStoreAccess.EnsureLoadPattern(i).Type == "Seismic",
                i => { using (var quake = new QuakeLoadingForm(i)) return quake.ShowDialog(list) == DialogResult.OK; });
            return list;
        }
    }
}
