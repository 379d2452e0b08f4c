using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO.Classes.PlanView;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Edit > Trim, Extend, Divide Frames, Divide Shells by Beams, Round Joint Coordinates, Assign
    /// to / Remove from Group; Assign > Groups (the groups dialog in its assign mode); Draw > Draw
    /// on All Stories; the link and cable tools' clicks and rubber bands in an elevation.
    /// </summary>
    public partial class MainForm
    {
        ToolStripMenuItem drawOnAllStoriesItem;

        /// <summary>
        /// Edit > Trim / Extend: with the cutting or target edges selected, each click on a frame
        /// in a plan or elevation trims it there (the clicked part goes) or extends its nearer end;
        /// the tool stays armed until another tool or Select Tool.
        /// </summary>
        void ArmTrimExtendTool(bool trim)
        {
            LeaveDrawTools();
            Myglobals.ToTrimFactor = trim ? 1 : 0;
            Myglobals.ToExtendFactor = trim ? 0 : 1;
        }

        /// <summary>A click of the trim / extend tool on the plan; false when neither is armed.</summary>
        bool TrimExtendPlanClick(int sx, int sy, double z)
        {
            if (Myglobals.ToTrimFactor == 0 && Myglobals.ToExtendFactor == 0) return false;
            int frame = FrameAtPoint(PlanProjector(), sx, sy);
            if (frame == 0) return true;
            ClickedPointX = ClickedPointXFrame = GraphicCurveMath.PlanToWorldX(sx);
            ClickedPointY = ClickedPointYFrame = GraphicCurveMath.PlanToWorldY(sy);
            ClickedPointZ = ClickedPointZFrame = z;
            if (Myglobals.ToTrimFactor == 1) AmsDraw.TrimFramesAny(frame);
            else AmsDraw.ExtendFramesAny(frame, 1);
            FrameToolChanged();
            return true;
        }

        /// <summary>
        /// A left click on an elevation of the tools that take it there: link, cable, trim, extend.
        /// False when none is armed.
        /// </summary>
        bool ElevModeClick(int sx, int sy)
        {
            if (LinkDrawController.IsActive || CableDrawController.IsActive)
            {
                if (LinkDrawController.IsActive) LinkDrawController.HandleElevClick(sx, sy);
                else CableDrawController.HandleElevClick(sx, sy);
                new DROWcls().Renderelev();
                return true;
            }
            if (Myglobals.ToTrimFactor == 0 && Myglobals.ToExtendFactor == 0) return false;
            int frame = FrameAtPoint(ElevProjector(), sx, sy);
            if (frame == 0) return true;
            if (Myglobals.ToTrimFactor == 1)
            {
                // The elevation trim works in the elevation's screen points.
                ClickedPointXFrame = sx;
                ClickedPointYFrame = sy;
                AmsDraw.TrimFramesAnyE(frame);
            }
            else
            {
                AmsDraw.getRealFromElevationPoint(sx, sy);
                ClickedPointXFrame = AmsDraw.Xdouble;
                ClickedPointYFrame = AmsDraw.Ydouble;
                ClickedPointZFrame = AmsDraw.Zdouble;
                AmsDraw.ExtendFramesAny(frame, 2);
            }
            FrameToolChanged();
            return true;
        }

        /// <summary>A click of the trim / extend tool in the 3D view: the frame under the pointer, at the point hit.</summary>
        bool TrimExtend3DClick(int sx, int sy, int vw, int vh)
        {
            GlPick.Hit hit;
            if (!GlPick.TryHit(sx, sy, vw, vh, out hit) || hit.Kind != GlPick.Kind.Frame) return false;
            // GL coordinates are model (X, Z, -Y).
            ClickedPointX = ClickedPointXFrame = hit.GlX;
            ClickedPointY = ClickedPointYFrame = -hit.GlZ;
            ClickedPointZ = ClickedPointZFrame = hit.GlY;
            if (Myglobals.ToTrimFactor == 1) AmsDraw.TrimFramesAny3D(hit.Index);
            else AmsDraw.ExtendFramesAny(hit.Index, 0);
            FrameToolChanged();
            return true;
        }

        /// <summary>The shown frame nearest to the screen point within the pick tolerance, or 0.</summary>
        static int FrameAtPoint(ScreenProjector project, int sx, int sy)
        {
            if (project == null) return 0;
            int best = 0;
            double bestD = PickTolerancePx;
            for (int f = 1; f <= StructuralModelAnalysisBridge.GetFrameCount(); f++)
            {
                double ax, ay, bx, by;
                if (StructuralModelAnalysisBridge.GetFrameVisible(f) != 0 || !ProjectFrame(project, f, out ax, out ay, out bx, out by)) continue;
                double d = DistanceToSegment(sx, sy, ax, ay, bx, by);
                if (d <= bestD) { bestD = d; best = f; }
            }
            return best;
        }

        void FrameToolChanged()
        {
            Myglobals.TheFileIsChanged = 1;
            MakeTempFiles(true);
            FillSellectedList();
            RefreshView();
        }

        /// <summary>The link / cable tool's rubber band follows the pointer in a plan or elevation.</summary>
        void UpdateLinkCableTip(object sender, int sx, int sy, bool plan)
        {
            if (!LinkDrawController.IsActive && !CableDrawController.IsActive) return;
            if (plan)
            {
                LinkDrawController.UpdatePlanTip(sx, sy);
                CableDrawController.UpdatePlanTip(sx, sy);
            }
            else
            {
                LinkDrawController.UpdateElevTip(sx, sy);
                CableDrawController.UpdateElevTip(sx, sy);
            }
            (sender as Control)?.Invalidate();
        }

        static void PaintLinkCableRubberBands(Graphics g, bool plan)
        {
            if (plan)
            {
                LinkElementDraw.PaintPlanRubberBand(g);
                CableElementDraw.PaintPlanRubberBand(g);
            }
            else
            {
                LinkElementDraw.PaintElevRubberBand(g);
                CableElementDraw.PaintElevRubberBand(g);
            }
        }

        /// <summary>The draft of Edit > Divide Frames.</summary>
        public sealed class DivideFramesDraft
        {
            [LangDisplayName("Number of Parts", "عدد الأجزاء", "Число частей")]
            public int Parts { get; set; } = 2;

            [LangDisplayName("Division Points Only", "نقاط التقسيم فقط", "Только точки деления"),
             LangDescription("The frames stay whole; the points are added to them.", "تبقى الإطارات كاملة وتضاف إليها النقاط.", "Стержни остаются целыми; к ним добавляются точки.")]
            public bool PointsOnly { get; set; }
        }

        /// <summary>
        /// Edit > Divide Frames: each selected frame into the typed number of equal parts (its
        /// loads, releases and rigid zones go with them), or with "division points only" the
        /// points added to the whole frame.
        /// </summary>
        void DivideFramesCommand()
        {
            var frames = new List<int>();
            for (int f = 1; f <= StructuralModelAnalysisBridge.GetFrameCount(); f++)
                if (StructuralModelAnalysisBridge.GetFrameSelected(f) == 1) frames.Add(f);
            var draft = new DivideFramesDraft();
            using (var form = new SectionPropertyGridForm(UiLang.T("Divide Frames", "تقسيم الإطارات", "Разделить стержни"), draft))
            {
                if (form.ShowDialog(this) != DialogResult.OK) return;
            }
            var divided = new List<int>();
            foreach (int f in frames)
            {
                var lengths = new double[Math.Max(draft.Parts, 0) + 1];
                for (int i = 1; i <= draft.Parts; i++) lengths[i] = StructuralModelAnalysisBridge.GetFrameLength(f) / draft.Parts;
                int before = StructuralModelAnalysisBridge.GetFrameCount();
                if (draft.PointsOnly) AmsDraw.DivideBeamSEC(f, draft.Parts, lengths);
                else AmsDraw.DivideBeam(f, draft.Parts, lengths);
                if (StructuralModelAnalysisBridge.GetFrameCount() > before) divided.Add(f);
            }
            new Form1Modules().ApiDeleteFrames(divided);
            FrameToolChanged();
        }

        /// <summary>Edit > Divide Shells by Beams: every floor slab split along the beams in its plane.</summary>
        void DivideShellsByBeamsCommand()
        {
            ShellDivideResult result = ShellDivideService.ExecuteAllShellsWithCoplanarBeams();
            if (!result.Success)
            {
                UiLang.MsgError(result.Message, result.Message, result.Message);
                return;
            }
            FillSellectedList();
            RefreshView();
        }

        /// <summary>The draft of Edit > Round Joint Coordinates.</summary>
        public sealed class RoundJointsDraft
        {
            [LangDisplayName("Decimal Places", "المنازل العشرية", "Знаков после запятой")]
            public int Decimals { get; set; } = 3;
        }

        /// <summary>Edit > Round Joint Coordinates: every joint's X, Y and Z to the typed number of decimals.</summary>
        void RoundJointsCommand()
        {
            var draft = new RoundJointsDraft();
            using (var form = new SectionPropertyGridForm(UiLang.T("Round Joint Coordinates", "تقريب إحداثيات العقد", "Округлить координаты узлов"), draft))
            {
                if (form.ShowDialog(this) != DialogResult.OK) return;
            }
            // AmsDraw.rounding is the places the other routines round to; it is kept.
            int places = AmsDraw.rounding;
            AmsDraw.rounding = draft.Decimals;
            try { AmsDraw.RoundNodes(); }
            finally { AmsDraw.rounding = places; }
            FrameToolChanged();
        }

        /// <summary>Edit > Assign to Group / Remove from Group: the selected elements.</summary>
        void GroupCommand(bool add)
        {
            if (add) Form1Modules.AddGroup();
            else Form1Modules.RemoveGroups();
            Myglobals.TheFileIsChanged = 1;
            RefreshView();
        }

        /// <summary>Assign > Groups...: the groups dialog adds the selection to, moves it to or removes it from the picked group.</summary>
        void AssignGroupsCommand()
        {
            Myglobals.IsGroupAssign = 1;
            try { ShowMenuDialog(() => new Define_Groups()); }
            finally { Myglobals.IsGroupAssign = 0; }
        }

        /// <summary>Draw > Draw on All Stories: the draw tools' option; a checked item.</summary>
        ToolStripMenuItem DrawOnAllStoriesCommand()
        {
            drawOnAllStoriesItem = Command("Draw on All Stories", "الرسم في كل الطوابق", "Рисовать на всех этажах", MenuIconKind.SelectByStories,
                () => drawOnAllStoriesItem.Checked = !drawOnAllStoriesItem.Checked);
            return drawOnAllStoriesItem;
        }

        /// <summary>
        /// With Draw on All Stories checked, the shell (0), architectural wall (1) or stair (2)
        /// just added from the clicked points goes to every other story too.
        /// </summary>
        void CopyDrawnToAllStories(int kind)
        {
            if (drawOnAllStoriesItem != null && drawOnAllStoriesItem.Checked)
                new Form1Modules().CreateShellInAllStory(kind);
        }
    }
}
