using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Menu commands that edit the model through a property grid (story, frame and shell
    /// assignments and loads) and the move tool of the Edit menu.
    /// </summary>
    public partial class MainForm
    {
        /// <summary>
        /// Edit > Move: arms the move tool; with something selected the first click picks the
        /// base point, otherwise Enter after selecting starts the picking.
        /// </summary>
        void ArmMoveTool()
        {
            LeaveDrawTools();
            Myglobals.MoveElements = 1;
            Myglobals.PickNumber = 0;
            GlElementMove.TryAdvanceToFirstPoint();
        }

        /// <summary>
        /// Define > Add Story: a story of the entered name and height goes on top of the
        /// existing ones. A height the model refuses (zero or negative) changes nothing.
        /// </summary>
        void AddStoryCommand()
        {
            var draft = new StoryDefinition("Story" + (StructuralModelAnalysisBridge.GetStoryNumbers() + 1), 3.0);
            using (var form = new SectionPropertyGridForm(UiLang.T("Add Story", "إضافة طابق", "Добавить этаж"), draft))
            {
                if (form.ShowDialog(this) != DialogResult.OK) return;
            }
            string error;
            if (!AddStory(draft, out error))
                UiLang.MsgError(error, error, error);
        }

        /// <summary>Adds a story on top through the add-in API; false with the reason when it is refused.</summary>
        public bool AddStory(StoryDefinition story, out string error)
        {
            var stories = new List<StoryDefinition>();
            double baseElevation = 0.0;
            foreach (StoryInfo s in addInManager.Api.GetStories())
            {
                if (s.Index == 0) baseElevation = s.Elevation;
                else stories.Add(new StoryDefinition(s.Name, s.Height));
            }
            stories.Add(story);
            try { addInManager.Api.SetStories(baseElevation, stories); }
            catch (ArgumentException ex)
            {
                error = ex.Message;
                return false;
            }
            error = null;
            Myglobals.TheFileIsChanged = 1;
            MakeTempFiles(true);
            RefreshExplorerAndViews();
            return true;
        }

        /// <summary>The first selected frame (1-based), or 0.</summary>
        static int FirstSelectedFrame()
        {
            int n = StructuralModelAnalysisBridge.GetFrameCount();
            for (int i = 1; i <= n; i++)
                if (StructuralModelAnalysisBridge.GetFrameSelected(i) == 1) return i;
            return 0;
        }

        /// <summary>The first selected shell (1-based), or 0.</summary>
        static int FirstSelectedShell()
        {
            int n = StructuralModelAnalysisBridge.GetShellCount();
            for (int i = 1; i <= n; i++)
                if (StructuralModelAnalysisBridge.GetShellSelected(i) == 1) return i;
            return 0;
        }

        /// <summary>
        /// Assign > Frame / Shell: the property grid of the first selected element; OK writes the
        /// draft into the model, Cancel leaves the model as it was.
        /// </summary>
        void ShowElementDraftDialog(string title, int element, Func<int, object> draft, Action<object> apply)
        {
            if (element < 1)
            {
                UiLang.MsgInfo("Select an element first.", "حدد عنصراً أولاً.", "Сначала выберите элемент.");
                return;
            }
            object model = draft(element);
            using (var form = new SectionPropertyGridForm(title, model))
            {
                if (form.ShowDialog(this) != DialogResult.OK) return;
            }
            apply(model);
            Myglobals.TheFileIsChanged = 1;
            MakeTempFiles(true);
            FillSellectedList();
            RefreshView();
        }

        void AssignFrameProperties()
        {
            ShowElementDraftDialog(UiLang.T("Frame Assignments", "إسنادات الإطار", "Назначения стержня"), FirstSelectedFrame(),
                f => new FrameAssignmentsPropertyModel(f), m => ((FrameAssignmentsPropertyModel)m).ApplyToModel());
        }

        void AssignFrameLoads()
        {
            ShowElementDraftDialog(UiLang.T("Frame Loads", "أحمال الإطار", "Нагрузки на стержень"), FirstSelectedFrame(),
                f => new FrameLoadsPropertyModel(f), m => ((FrameLoadsPropertyModel)m).ApplyToModel());
        }

        void AssignShellProperties()
        {
            ShowElementDraftDialog(UiLang.T("Shell Assignments", "إسنادات القشرية", "Назначения оболочки"), FirstSelectedShell(),
                s => new ShellAssignmentsPropertyModel(s), m => ((ShellAssignmentsPropertyModel)m).ApplyToModel());
        }

        void AssignShellLoads()
        {
            ShowElementDraftDialog(UiLang.T("Shell Loads", "أحمال القشرية", "Нагрузки на оболочку"), FirstSelectedShell(),
                s => new ShellLoadsPropertyModel(s), m => ((ShellLoadsPropertyModel)m).ApplyToModel());
        }

        /// <summary>
        /// Define > PushOver Options: the pushover settings in a property grid; OK copies the
        /// draft into the settings, Cancel leaves them as they were.
        /// </summary>
        void ShowPushOverOptions()
        {
            var draft = new PushOverOptionsPropertyModel();
            using (var form = new SectionPropertyGridForm(UiLang.T("PushOver Options", "خيارات PushOver", "Параметры PushOver"), draft))
            {
                if (form.ShowDialog(this) != DialogResult.OK) return;
            }
            draft.ApplyToModel();
            Myglobals.TheFileIsChanged = 1;
        }
    }
}
