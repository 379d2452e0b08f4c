/*
 * Plain data types for a shear wall pier: its per-story reinforcement with a bar schedule and
 * rebar polylines, and the settings used in its design. They hold no logic. A pier owns its list
 * of stories, and each story owns its schedule items and paths. Every list is a get-only property
 * created with its object, so callers fill it in place rather than replace it.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    /// <summary>
    /// One schedule line; Mark, Desc and Shape start as empty strings rather than null.
    /// </summary>
    public class StructuralShearWallBarItem
    {
        public string Mark = "";
        public string Desc = "";
        public string Shape = "";
        public int Dia;
        public int Count;
        public double LengthMm;
    }

    /// <summary>
    /// Points holds coordinate arrays in order.
    /// </summary>
    public class StructuralShearWallRebarPath
    {
        public int Kind;
        public double DiaM;
        public int Story;
        public List<double[]> Points { get; } = new List<double[]>();
    }

    /// <summary>
    /// Defaults are 12 at 200 vertical, 10 at 200 horizontal, 16 boundary bars, 10 at 100 ties with
    /// two legs each way, cover 40, and two curtains. BeLen and BeBars start at zero. ZLo and ZHi
    /// bound the story along Z.
    /// </summary>
    public class StructuralShearWallStory
    {
        public int Story;
        public string Name = "";
        public double ZLo;
        public double ZHi;
        public bool First;
        public bool Top;
        public bool Edited;
        public int Curtains = 2;
        public double DiaV = 12;
        public double SpV = 200;
        public double DiaH = 10;
        public double SpH = 200;
        public double BeLen;
        public int BeBars;
        public double BeDia = 16;
        public double TieDia = 10;
        public double TieSp = 100;
        public int TieLegsAcross = 2;
        public int TieLegsAlong = 2;
        public double Cover = 40;
        public List<StructuralShearWallBarItem> Schedule { get; } = new List<StructuralShearWallBarItem>();
        public List<StructuralShearWallRebarPath> Paths { get; } = new List<StructuralShearWallRebarPath>();
    }

    /// <summary>
    /// Only Index is a property; the rest are public fields, with Fc 30, Fy and Fyt 420, and Es
    /// 200000 by default.
    /// </summary>
    public class StructuralShearWallPier : IStructuralEntity
    {
        public int Index { get; set; }
        public string Name = "";
        public double LwMm;
        public double TMm;
        public double HwMm;
        public double Fc = 30;
        public double Fy = 420;
        public double Fyt = 420;
        public double Es = 200000;
        public int MaterialIndex;
        public double ZBot;
        public double ZTop;
        public string Source = "";
        public List<StructuralShearWallStory> Stories { get; } = new List<StructuralShearWallStory>();
    }

    /// <summary>
    /// Mode, DriftRatio and both overrides start at zero, while the phi factors, limits and Auto
    /// values carry the nonzero defaults shown.
    /// </summary>
    public class StructuralShearWallDesignSettings
    {
        public int Mode;
        public double DriftRatio;
        public double FcOverride;
        public double FyOverride;
        public double Phi_Shear = 0.75;
        public double Phi_Comp = 0.65;
        public double Phi_Tens = 0.90;
        public double DistRhoMax = 0.01;
        public double BeRatioMax = 0.04;
        public double BeLenFactor = 0.15;
        public double BoundaryStressLimit = 0.2;
        public double BoundaryStressOff = 0.15;
        public double Lambda = 1.0;
        public double AutoDiaV = 12;
        public double AutoDiaH = 10;
        public double AutoDiaBe = 20;
        public double AutoDiaTie = 10;
        public double AutoSpStep = 25;
        public double AutoSpMin = 100;
        public double AutoTieStep = 5;
        public double AutoCover = 40;
        public bool AutoExposed = true;
    }
}
