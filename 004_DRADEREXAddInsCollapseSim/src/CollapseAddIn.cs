/*
 * Adds a host tool that opens one reusable window, reads the open model's members, builds a seeded
 * collapse simulation and shows it in a 3D view with volume totals. Execute creates or restores
 * that window and then always reloads it from the model. In fall mode the window plays the
 * simulated collapse along a time slider. In stay mode the user clicks a point, and a stability
 * check runs with the radius, live-load factor, drop divisor and ratio limit; the window then
 * colours chunks by the verdict it returns. The flags _busy, _updatingTime and _holdClose stop
 * repeated reloads, slider feedback loops and closing during a check.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO;
namespace DRADEREX.AddIns.CollapseSim {
 /// <summary>
 /// The attribute repeats the text that Name, Description, Version and Author return, so a change
 /// to one has to be made in both places.
 /// </summary>
 [AddIn("Collapse Simulation", Description = "Reads the open model and draws a collapsed building with rubble-pile volume.", Version = "1.0.0", Author = "DRADEREX", Category = "Tools", MinApiVersion = "2.12", Id = "DRADEREX.AddIns.CollapseSim", Order = 40)]
 public sealed class CollapseAddIn : IAddInV2, IAddIn, IAddInLocalized {
  /// <summary>
  /// Set by Initialize, and replaced in OnLoaded whenever the context supplies a host; CanExecute
  /// reports whether it is non-null.
  /// </summary>
  private AMSAPI _api;
  /// <summary>
  /// A single window instance reused across Execute calls until it is disposed or Shutdown clears
  /// it.
  /// </summary>
  private CollapseForm _form;
  public string Name { get { return "Collapse Simulation"; } }
  public string Description { get { return "Reads the open model and draws a collapsed building with rubble-pile volume."; } }
  public string Version { get { return "1.0.0"; } }
  public string Author { get { return "DRADEREX"; } }
  public Image Icon { get { return null; } }
  public void Initialize(AMSAPI api) { _api = api; }
  public void OnLoaded(IAddInContext context) {
   // A null context or a null host leaves the API from Initialize in place.
   if (context != null && context.Host != null) _api = context.Host;
   if (context != null) context.Log("Collapse simulation add-in loaded.", LogLevel.Info);
  }
  public bool CanExecute() { return _api != null; }
  /// <summary>
  /// Arabic and Russian get their own text; every other language falls back to the English text.
  /// </summary>
  public AddInDisplayInfo GetDisplayInfo(DraderexLanguage language) {
   if (language == DraderexLanguage.Arabic) return new AddInDisplayInfo { Name = "محاكاة انهيار المبنى", Description = "قراءة الموديل ورسم المبنى المتهدم مع حجم كومة الركام", Category = "أدوات" };
   if (language == DraderexLanguage.Russian) return new AddInDisplayInfo { Name = "Моделирование обрушения", Description = "Чтение модели и объём завала", Category = "Инструменты" };
   return new AddInDisplayInfo { Name = "Collapse Simulation", Description = "Reads the open model and draws a collapsed building with rubble-pile volume.", Category = "Tools" };
  }
  public void Execute() {
   if (_form == null || _form.IsDisposed) {
    _form = new CollapseForm(_api);
    Form main = null;
    // The first open MainForm becomes the owner, so the tool window stays above it; with none
    // open, the window is shown without an owner.
    foreach (Form f in Application.OpenForms) { if (f is MainForm) { main = f; break; } }
    if (main == null) _form.Show(); else _form.Show(main);
   } else {
    if (_form.WindowState == FormWindowState.Minimized) _form.WindowState = FormWindowState.Normal;
    _form.BringToFront();
   }
   // This runs in both branches, so each Execute rereads the model with the current checkbox and
   // seed settings.
   _form.ReloadFromModel();
  }
  public void Shutdown() {
   // Closing goes through OnFormClosing, which cancels the close while a stability check holds it
   // open; the reference is cleared either way.
   if (_form != null && !_form.IsDisposed) _form.Close();
   _form = null;
  }
 }
 /// <summary>
 /// Side panel plus 3D view; the private fields below share state between the event handlers.
 /// </summary>
 public sealed class CollapseForm : Form {
  private readonly AMSAPI _api;
  private readonly RubbleView _view;
  private readonly CheckBox _arch;
  private readonly CheckBox _roofs;
  private readonly NumericUpDown _seed;
  private readonly RadioButton _modeFall;
  private readonly RadioButton _modeStay;
  private readonly Panel _stayPanel;
  private readonly NumericUpDown _radius;
  private readonly NumericUpDown _live;
  private readonly NumericUpDown _dropN;
  private readonly NumericUpDown _ratio;
  private readonly CheckBox _sphere;
  private readonly Label _radiusCaption;
  private readonly Label _liveCaption;
  private readonly Label _dropCaption;
  private readonly Label _ratioCaption;
  private readonly Button _read;
  private readonly Button _play;
  private readonly Button _fit;
  private readonly TrackBar _time;
  private readonly Label[] _captions;
  private readonly Label[] _values;
  private readonly Label _status;
  private readonly Label _hint;
  /// <summary>
  /// Blocks a reload or stability check from starting while another one is running.
  /// </summary>
  private bool _busy;
  /// <summary>
  /// Set while code moves the slider itself, so that OnTrack does not treat the move as user input
  /// and stop playback.
  /// </summary>
  private bool _updatingTime;
  /// <summary>
  /// Set for the length of a stability check; OnFormClosing cancels closing while it is true.
  /// </summary>
  private bool _holdClose;
  /// <summary>
  /// Whether _point holds a clicked location for the stability check.
  /// </summary>
  private bool _hasPoint;
  private Vec3 _point;
  private UiText _text;
  public CollapseForm(AMSAPI api) {
   _api = api;
   // With no API the window uses Arabic text, and ApplyLanguage uses the same fallback.
   _text = UiText.For(api != null ? api.CurrentLanguage : DraderexLanguage.Arabic);
   Font = new Font("Segoe UI", 9.5f);
   Text = _text.Title;
   StartPosition = FormStartPosition.CenterScreen;
   Size = new Size(1180, 760);
   MinimumSize = new Size(860, 560);
   BackColor = Color.FromArgb(24, 26, 30);
   KeyPreview = true;
   _view = new RubbleView { Dock = DockStyle.Fill };
   _view.TimeChanged += delegate(double t) { OnViewTime(t); };
   _view.WorldPicked += delegate(Vec3 point) { OnPicked(point); };
   Panel side = new Panel { Dock = DockStyle.Right, Width = 318, BackColor = Color.FromArgb(32, 34, 38), Padding = new Padding(12, 10, 12, 10) };
   if (api != null && api.IsRightToLeft) side.RightToLeft = RightToLeft.Yes;
   FlowLayoutPanel col = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, BackColor = side.BackColor };
   _read = MakeButton(_text.Read);
   _read.Click += delegate { ReloadFromModel(); };
   _play = MakeButton(_text.Play);
   // In stay mode with nothing playing, the button runs the check; in every other case it starts
   // or stops playback.
   _play.Click += delegate { if (_modeStay.Checked && !_view.Playing) RunStay(); else TogglePlay(); };
   _modeFall = MakeRadio(_text.ModeFall, true);
   _modeStay = MakeRadio(_text.ModeStay, false);
   _modeFall.CheckedChanged += delegate { OnMode(); };
   _modeStay.CheckedChanged += delegate { OnMode(); };
   // Ranges for radius, live factor, drop divisor and ratio limit, given as minimum, maximum,
   // default and decimal places.
   _radius = MakeNumber(0.5m, 80m, 3m, 1);
   _live = MakeNumber(0m, 1.5m, 0.5m, 2);
   _dropN = MakeNumber(5m, 200m, 20m, 0);
   _ratio = MakeNumber(0.2m, 5m, 1m, 2);
   _radiusCaption = MakeCaption(_text.Radius);
   _liveCaption = MakeCaption(_text.Live);
   _dropCaption = MakeCaption(_text.Drop);
   _ratioCaption = MakeCaption(_text.Ratio);
   _sphere = MakeCheck(_text.Sphere, false);
   // Placed by hand below the four rows that AddStayRow puts at y 0, 32, 64 and 96.
   _sphere.Location = new Point(0, 128);
   _sphere.CheckedChanged += delegate { PushSphere(); };
   _radius.ValueChanged += delegate { PushSphere(); };
   _stayPanel = new Panel { Width = 286, Height = 160, Visible = false, BackColor = Color.FromArgb(32, 34, 38) };
   AddStayRow(_stayPanel, _radiusCaption, _radius, 0);
   AddStayRow(_stayPanel, _liveCaption, _live, 32);
   AddStayRow(_stayPanel, _dropCaption, _dropN, 64);
   AddStayRow(_stayPanel, _ratioCaption, _ratio, 96);
   _stayPanel.Controls.Add(_sphere);
   _fit = MakeButton(_text.Fit);
   _fit.Click += delegate { _view.Fit(); };
   // Slider positions 0 to 1000 stand for view time 0 to 1; OnTrack divides by 1000 and OnViewTime
   // multiplies back.
   _time = new TrackBar { Minimum = 0, Maximum = 1000, TickFrequency = 100, Width = 280, Height = 36, BackColor = side.BackColor };
   _time.ValueChanged += OnTrack;
   _arch = MakeCheck(_text.Arch, true);
   _roofs = MakeCheck(_text.Roof, true);
   _seed = new NumericUpDown { Minimum = 1, Maximum = 9999, Value = 1, Width = 90, BackColor = Color.FromArgb(48, 50, 56), ForeColor = Color.WhiteSmoke };
   // Ten rows: seven per-kind volumes, then solid volume, pile volume and pile height, in the
   // order FillNumbers fills them.
   _captions = new Label[10];
   _values = new Label[10];
   TableLayoutPanel grid = new TableLayoutPanel { Width = 286, Height = 250, ColumnCount = 2, BackColor = side.BackColor };
   grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 62));
   grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 38));
   for (int i = 0; i < 10; i++) {
    _captions[i] = new Label { ForeColor = Color.FromArgb(214, 208, 196), AutoSize = true, Margin = new Padding(0, 3, 0, 3) };
    _values[i] = new Label { ForeColor = Color.White, AutoSize = true, Text = "—" };
    grid.Controls.Add(_captions[i], 0, i);
    grid.Controls.Add(_values[i], 1, i);
   }
   _status = new Label { ForeColor = Color.FromArgb(232, 196, 140), Width = 286, Height = 110, Text = "" };
   _hint = new Label { ForeColor = Color.FromArgb(150, 148, 140), Width = 286, Height = 120 };
   col.Controls.Add(_read);
   col.Controls.Add(_modeFall);
   col.Controls.Add(_modeStay);
   col.Controls.Add(_stayPanel);
   col.Controls.Add(_play);
   col.Controls.Add(_time);
   col.Controls.Add(_fit);
   col.Controls.Add(_arch);
   col.Controls.Add(_roofs);
   FlowLayoutPanel seedRow = new FlowLayoutPanel { Width = 286, Height = 32, FlowDirection = FlowDirection.LeftToRight, BackColor = side.BackColor, WrapContents = false };
   Label seedCaption = new Label { Text = _text.Seed, ForeColor = Color.FromArgb(214, 208, 196), AutoSize = true, Margin = new Padding(0, 6, 8, 0), Tag = "seed" };
   seedRow.Controls.Add(seedCaption);
   seedRow.Controls.Add(_seed);
   col.Controls.Add(seedRow);
   col.Controls.Add(grid);
   col.Controls.Add(_status);
   col.Controls.Add(_hint);
   side.Controls.Add(col);
   Controls.Add(_view);
   Controls.Add(side);
   ApplyLanguage();
   // Unsubscribed in OnFormClosed so the API does not keep calling a closed form.
   if (api != null) api.LanguageChanged += OnLanguage;
   KeyDown += OnKey;
  }
  /// <summary>
  /// Builds a new simulation from the model and resets the slider; it returns at once if another
  /// reload or check is already running.
  /// </summary>
  public void ReloadFromModel() {
   if (_busy) return;
   _busy = true;
   UseWaitCursor = true;
   try {
    ReadOptions opt = new ReadOptions { IncludeArchWalls = _arch.Checked, IncludeRoofs = _roofs.Checked };
    ReadResult read = ModelReader.Read(_api, opt);
    // An error only aborts when no members were read; in that case the previous simulation stays
    // on screen.
    if (!string.IsNullOrEmpty(read.Error) && read.Members.Count == 0) {
     _status.Text = read.Error;
     return;
    }
    Simulation sim = CollapseEngine.Build(read.Members, (int)_seed.Value);
    _view.Simulation = sim;
    FillNumbers(read, sim);
    // A read error that still produced members is shown in place of the ready message, while the
    // new results are displayed.
    if (!string.IsNullOrEmpty(read.Error)) _status.Text = read.Error;
    else if (sim.Chunks.Length == 0) _status.Text = _text.Empty;
    else _status.Text = _text.Ready;
    if (_api != null) _api.Log("Collapse sim: members=" + read.Members.Count + " chunks=" + sim.Chunks.Length + " solid=" + sim.SolidVolume.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + " pile=" + sim.PileVolume.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture), LogLevel.Info);
    // The reset is wrapped in _updatingTime so OnTrack does not fire and stop the view.
    _updatingTime = true;
    _time.Value = 0;
    _updatingTime = false;
    SetPlayCaption();
   } catch (Exception ex) {
    _status.Text = ex.Message;
   } finally {
    UseWaitCursor = false;
    _busy = false;
   }
  }
  private void FillNumbers(ReadResult read, Simulation sim) {
   // Unit suffix added to every volume; the pile height on row 9 gets its own suffix.
   string u = " م³";
   _values[0].Text = F(sim.VolumeByKind[0]) + u;
   _values[1].Text = F(sim.VolumeByKind[1]) + u;
   _values[2].Text = F(sim.VolumeByKind[2]) + u;
   _values[3].Text = F(sim.VolumeByKind[3]) + u;
   _values[4].Text = F(sim.VolumeByKind[4]) + u;
   _values[5].Text = F(sim.VolumeByKind[5]) + u;
   _values[6].Text = F(sim.VolumeByKind[6]) + u;
   _values[7].Text = F(sim.SolidVolume) + u;
   _values[8].Text = F(sim.PileVolume) + u;
   _values[9].Text = sim.PileHeight.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " م";
   _hint.Text = _text.Counts(read, sim.Chunks.Length) + "\n" + _text.Hint;
  }
  /// <summary>
  /// Two decimals with the invariant culture, so 3.5 becomes "3.50" whatever the user's locale.
  /// </summary>
  private static string F(double v) { return v.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture); }
  private void SetPlayCaption() {
   if (_modeStay.Checked) _play.Text = _view.Playing ? _text.Stop : _text.Check;
   else _play.Text = _view.Playing ? _text.Stop : _text.Play;
  }
  private void TogglePlay() {
   if (_view.Playing) { _view.Stop(); SetPlayCaption(); return; }
   _view.Play();
   SetPlayCaption();
  }
  /// <summary>
  /// A user drag stops playback and seeks the view; for example slider value 250 sets time 0.25.
  /// </summary>
  private void OnTrack(object sender, EventArgs e) {
   if (_updatingTime) return;
   _view.Stop();
   SetPlayCaption();
   _view.Time = _time.Value / 1000.0;
  }
  /// <summary>
  /// Mirrors the view's time on the slider: t 0.4567 gives 457, and t 1.2 is clamped to 1000.
  /// </summary>
  private void OnViewTime(double t) {
   _updatingTime = true;
   int v = (int)Math.Round(t * 1000.0);
   if (v < 0) v = 0;
   if (v > 1000) v = 1000;
   // The assignment happens under _updatingTime, so OnTrack does not stop the playback that raised
   // this event.
   if (_time.Value != v) _time.Value = v;
   _updatingTime = false;
   SetPlayCaption();
  }
  private void OnKey(object sender, KeyEventArgs e) {
   if (e.KeyCode == Keys.Space) {
    // In stay mode, Space only toggles playback once damage with falling chunks exists.
    if (_modeStay.Checked) { if (_view.HasFallingDamage) TogglePlay(); }
    else TogglePlay();
    e.Handled = true;
   }
  }
  private void OnLanguage(object sender, LanguageChangedEventArgs e) {
   if (IsDisposed) return;
   // Queues ApplyLanguage with BeginInvoke on the form's own thread, and does nothing once the
   // form is disposed.
   BeginInvoke(new Action(ApplyLanguage));
  }
  /// <summary>
  /// Relabels every caption from the current language; the value labels keep their numbers.
  /// </summary>
  private void ApplyLanguage() {
   _text = UiText.For(_api != null ? _api.CurrentLanguage : DraderexLanguage.Arabic);
   Text = _text.Title;
   _read.Text = _text.Read;
   SetPlayCaption();
   _modeFall.Text = _text.ModeFall;
   _modeStay.Text = _text.ModeStay;
   _radiusCaption.Text = _text.Radius;
   _liveCaption.Text = _text.Live;
   _dropCaption.Text = _text.Drop;
   _ratioCaption.Text = _text.Ratio;
   _sphere.Text = _text.Sphere;
   _fit.Text = _text.Fit;
   _arch.Text = _text.Arch;
   _roofs.Text = _text.Roof;
   string[] cap = _text.Captions();
   for (int i = 0; i < cap.Length && i < _captions.Length; i++) _captions[i].Text = cap[i];
   // Replaces the hint text, dropping the counts that FillNumbers added until the next reload.
   _hint.Text = _text.Hint;
  }
  private static Button MakeButton(string text) {
   return new Button { Text = text, Width = 280, Height = 32, FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(92, 72, 52), ForeColor = Color.White, Margin = new Padding(0, 0, 0, 6) };
  }
  /// <summary>
  /// Both radio buttons raise CheckedChanged on each switch, so this runs twice; each run clears
  /// damage, the picked point and playback.
  /// </summary>
  private void OnMode() {
   bool stay = _modeStay.Checked;
   _stayPanel.Visible = stay;
   // Clicking in the view only picks points in stay mode.
   _view.PickEnabled = stay;
   _view.Stop();
   _view.ClearDamage();
   _hasPoint = false;
   _play.Text = stay ? _text.Check : _text.Play;
   if (stay) _status.Text = _text.ClickBuilding;
   PushSphere();
  }
  private void PushSphere() {
   // The radius sent to the view is the same value a stability check will use.
   _view.SetSphere(_sphere.Checked, (double)_radius.Value);
  }
  private void OnPicked(Vec3 point) {
   // Picks are ignored outside stay mode.
   if (!_modeStay.Checked) return;
   _point = point;
   _hasPoint = true;
   _view.Stop();
   // Time goes back to zero so that a new check starts from an intact view.
   _updatingTime = true;
   _time.Value = 0;
   _updatingTime = false;
   _view.Time = 0;
   _view.ShowMarker(point);
   SetPlayCaption();
   _status.Text = _text.PointAt(point.X, point.Y, point.Z);
  }
  /// <summary>
  /// Checks in order that nothing else is busy, that a point was picked and that the simulation has
  /// chunks; each failure puts its own message in the status.
  /// </summary>
  private void RunStay() {
   if (_busy) return;
   if (!_hasPoint) { _status.Text = _text.ClickBuilding; return; }
   if (_view.Simulation == null || _view.Simulation.Chunks == null || _view.Simulation.Chunks.Length == 0) { _status.Text = _text.Empty; return; }
   _busy = true;
   _holdClose = true;
   UseWaitCursor = true;
   _status.Text = _text.Checking;
   try {
    StayRequest req = new StayRequest();
    req.Point = _point;
    req.Radius = (double)_radius.Value;
    req.LiveFactor = (double)_live.Value;
    req.DropDivisor = (double)_dropN.Value;
    req.RatioLimit = (double)_ratio.Value;
    // The check runs on the form's thread; while it runs, _holdClose cancels any request to close
    // the form.
    StayResult stay = StabilityCheck.Run(_api, req);
    ApplyStay(stay, req.Radius);
   } finally {
    _holdClose = false;
    UseWaitCursor = false;
    _busy = false;
   }
  }
  /// <summary>
  /// Resets the view, then handles the Detail codes before it looks at the verdict, so a code takes
  /// precedence over any verdict.
  /// </summary>
  private void ApplyStay(StayResult stay, double radius) {
    _view.Stop();
    _updatingTime = true;
    _time.Value = 0;
    _updatingTime = false;
    _view.Time = 0;
    if (stay == null) { _status.Text = _text.CheckFailed; return; }
   if (stay.Detail != null && stay.Detail.StartsWith("SNAP")) {
    // After the "SNAP" prefix, the rest of Detail is shown as extra text below the message.
    _status.Text = _text.SnapFailed + "\n" + stay.Detail.Substring(4).Trim();
    _view.ShowMarker(_point);
    return;
   }
   if (stay.Detail == "SAVE") { _status.Text = _text.SaveFirst; _view.ShowMarker(_point); return; }
   if (stay.Detail == "EMPTY") { _status.Text = _text.ZoneEmpty; _view.ShowMarker(_point); return; }
   if (stay.Detail == "NOLOAD") { _status.Text = _text.NoGravity; _view.ShowMarker(_point); return; }
   // For a solver failure, ShowZoneOnly marks the zone and plays the fall because Detail is
   // "SOLVER".
   if (stay.Detail == "SOLVER") { _status.Text = _text.SolverZone; ShowZoneOnly(stay, radius); SetPlayCaption(); return; }
    if (stay.Detail != null && stay.Detail.StartsWith("RESTORE")) { _status.Text = _text.RestoreFailed; return; }
    if (stay.Verdict == StayVerdict.NoData) { _status.Text = string.IsNullOrEmpty(stay.Detail) ? _text.CheckFailed : stay.Detail; _view.ShowMarker(_point); return; }
   ShowZoneOnly(stay, radius);
   // A negative MaxRatio means no ratio was found, so a dash is shown instead.
   string ratio = stay.MaxRatio < 0 ? "—" : stay.MaxRatio.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
   if (stay.Verdict == StayVerdict.Stands) _status.Text = _text.Stands(stay.RemovedFrames, stay.RemovedShells, stay.MaxDrop, stay.DropLimit, ratio, stay.LoadName);
   else if (stay.Verdict == StayVerdict.Local) _status.Text = _text.Local(stay.RemovedFrames, stay.RemovedShells, stay.FailedFrames, stay.MaxDrop, stay.DropLimit, ratio, stay.LoadName);
   else _status.Text = _text.Global(stay.RemovedFrames, stay.RemovedShells, stay.MaxDrop, stay.DropLimit, ratio, stay.LoadName);
   // Only a local or global failure plays the fall; a building that stands stays still.
   if (stay.Verdict != StayVerdict.Stands) _view.Play();
   SetPlayCaption();
  }
  /// <summary>
  /// Gives each chunk a role byte: when the building stands, 1 for the removed zone and 2 for the
  /// rest; otherwise 0 for falling chunks and 2 for the rest.
  /// </summary>
  private void ShowZoneOnly(StayResult stay, double radius) {
   Simulation sim = _view.Simulation;
   DamageView v = new DamageView();
   v.HasMarker = true;
   v.Marker = _point;
   v.Role = new byte[sim.Chunks.Length];
    double r2 = radius * radius;
   for (int i = 0; i < sim.Chunks.Length; i++) {
    Chunk ch = sim.Chunks[i];
    if (ch == null) continue;
    // A chunk with SourceId 0 counts as removed if its start lies within the radius; with radius
    // 3, r2 is 9, so a chunk 2 away (4 ≤ 9) is included.
    bool center = stay.Removed.Contains(ch.SourceId) || (ch.SourceId == 0 && (ch.StartPos - _point).Length2 <= r2);
    bool failedHere = stay.Failed.Contains(ch.SourceId);
    // With FallAbove set, every chunk starting at or above FallAboveZ is treated as falling.
    bool above = stay.FallAbove && ch.StartPos.Z >= stay.FallAboveZ;
    bool hot = stay.Verdict != StayVerdict.Stands && (center || failedHere || above);
    if (stay.Verdict == StayVerdict.Stands) v.Role[i] = (byte)(center ? 1 : 2);
    else v.Role[i] = (byte)(hot ? 0 : 2);
   }
   _view.SetDamage(v);
   if (stay.Detail == "SOLVER") _view.Play();
  }
  protected override void OnFormClosing(FormClosingEventArgs e) {
    // Cancelled while a stability check is running.
    if (_holdClose) { e.Cancel = true; return; }
    base.OnFormClosing(e);
   }
 private static RadioButton MakeRadio(string text, bool on) {
   return new RadioButton { Text = text, Checked = on, AutoSize = true, ForeColor = Color.FromArgb(232, 196, 140), Margin = new Padding(0, 2, 0, 2) };
  }
  private static Label MakeCaption(string text) {
   return new Label { Text = text, AutoSize = true, ForeColor = Color.FromArgb(214, 208, 196), Margin = new Padding(0, 6, 8, 0) };
  }
  private static NumericUpDown MakeNumber(decimal min, decimal max, decimal value, int decimals) {
   // The step is 1 when there are no decimal places and 0.1 otherwise, so the two-decimal live and
   // ratio boxes still step by 0.1.
   return new NumericUpDown { Minimum = min, Maximum = max, DecimalPlaces = decimals, Increment = decimals == 0 ? 1m : 0.1m, Value = value, Width = 72, BackColor = Color.FromArgb(48, 50, 56), ForeColor = Color.WhiteSmoke };
  }
  private static void AddStayRow(Panel panel, Label caption, NumericUpDown number, int top) {
   // The caption sits 4 px lower to line up with the text in the number box at x 190.
   caption.Location = new Point(0, top + 4);
   number.Location = new Point(190, top);
   panel.Controls.Add(caption);
   panel.Controls.Add(number);
  }
  private static CheckBox MakeCheck(string text, bool on) {
   return new CheckBox { Text = text, Checked = on, AutoSize = true, ForeColor = Color.FromArgb(220, 214, 202), Margin = new Padding(0, 2, 0, 2) };
  }
  protected override void OnFormClosed(FormClosedEventArgs e) {
   // Undoes the LanguageChanged subscription made in the constructor.
   if (_api != null) _api.LanguageChanged -= OnLanguage;
   base.OnFormClosed(e);
  }
 }
}
