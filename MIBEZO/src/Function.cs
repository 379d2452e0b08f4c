/*
 * Chooses a display string by a global language setting, and holds one function definition:
 * generation settings such as period, amplitude and frequency range, file-import settings, and
 * sampled time and value lists, plus a copy operation that duplicates all of it.
 */
using System;

namespace MIBEZO
{
  // Local text chooser per Myglobals.TheLanguage (1=AR, 2=RU, other=EN).
  internal static class ThText
  {
    /// <summary>
    /// The global is read on every call, so text produced after a language change follows the new
    /// setting; nothing is cached.
    /// </summary>
    public static string S(string en, string ar, string ru)
    {
      if (Myglobals.TheLanguage == 1) return ar;
      if (Myglobals.TheLanguage == 2) return ru;
      return en;
    }
  }

  public sealed class ThFunction
  {
    public string Name = "";
    public int Type = 0;
    public double Period = 1.0;
    public double Amplitude = 1.0;
    public double RampTime = 1.0;
    public double MaxTime = 10.0;
    public int Steps = 20;
    public int Cycles = 5;
    public double FreqMin = 0.01;
    public double FreqMax = 100.0;
    public string TargetSpectrum = "";
    public string ReferenceName = "";
    public int SpecUnit = 0;
    public int HistUnit = 0;
    public string FilePath = "";
    public int HeaderLines = 0;
    public int PrefixChars = 0;
    public int PointsPerLine = 1;
    public int ValuesMode = 0;
    public double EqualDt = 0.02;
    public int FormatMode = 0;
    public int CharsPerItem = 10;
    public System.Collections.Generic.List<double> Time =
      new System.Collections.Generic.List<double>();
    public System.Collections.Generic.List<double> Value =
      new System.Collections.Generic.List<double>();

    /// <summary>
    /// Returns an independent copy: strings are shared by reference since they are immutable, and
    /// value fields are assigned.
    /// </summary>
    public ThFunction Clone()
    {
      ThFunction t = new ThFunction();
      t.Name = Name; t.Type = Type; t.Period = Period; t.Amplitude = Amplitude;
      t.RampTime = RampTime; t.MaxTime = MaxTime; t.Steps = Steps; t.Cycles = Cycles;
      t.FreqMin = FreqMin; t.FreqMax = FreqMax; t.TargetSpectrum = TargetSpectrum;
      t.ReferenceName = ReferenceName; t.SpecUnit = SpecUnit; t.HistUnit = HistUnit;
      t.FilePath = FilePath; t.HeaderLines = HeaderLines; t.PrefixChars = PrefixChars;
      t.PointsPerLine = PointsPerLine; t.ValuesMode = ValuesMode; t.EqualDt = EqualDt;
      t.FormatMode = FormatMode;
      t.CharsPerItem = CharsPerItem;
      // New lists keep the clone's samples separate, so adding to or editing one object's Time or
      // Value does not alter the other's.
      t.Time = new System.Collections.Generic.List<double>(Time);
      t.Value = new System.Collections.Generic.List<double>(Value);
      return t;
    }
  }
}
