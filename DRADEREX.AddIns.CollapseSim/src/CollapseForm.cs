/*
 * Floating window that reads the model, builds a collapse simulation, and shows it in a RubbleView
 * next to a panel of controls and numbers. ReloadFromModel reads members using the two include
 * checkboxes, builds the simulation with the chosen seed, and fills ten result rows. In fall mode
 * the play button animates the collapse. In stay mode the user first picks a point in the view,
 * then StabilityCheck runs, and its result is turned into per-chunk roles that DebrisRest places
 * and the view animates. Three shared flags coordinate the handlers: _busy blocks re-entry,
 * _updatingTime mutes the slider handler, and _holdClose cancels closing.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using MIBEZO;

namespace DRADEREX.AddIns.CollapseSim
{
    // النافذة العائمة: المشهد على اليسار، ولوحة الأزرار والأرقام على اليمين.
    public sealed class CollapseForm : Form
    {
        private readonly AMSAPI _api;
        private readonly RubbleView _view;
        private readonly CheckBox _arch, _roofs;
        private readonly NumericUpDown _seed;
        private readonly RadioButton _modeFall, _modeStay;
        private readonly Panel _stayPanel;
        private readonly NumericUpDown _radius, _live, _dropN, _ratio;
        private readonly CheckBox _sphere;
        private readonly Label _radiusCaption, _liveCaption, _dropCaption, _ratioCaption;
        private readonly Button _read, _play, _fit;
        private readonly TrackBar _time;
        private readonly Label[] _captions, _values;
        private readonly Label _status, _hint;
        /// <summary>
        /// Set during a reload or a stability check, so a second click does nothing until the first
        /// one finishes.
        /// </summary>
        private bool _busy;
        /// <summary>
        /// Raised while code moves the slider, so OnTrack does not treat that move as a user drag
        /// that stops playback.
        /// </summary>
        private bool _updatingTime = false;
        /// <summary>
        /// Set only while RunStay is in progress, and OnFormClosing cancels any close request
        /// meanwhile.
        /// </summary>
        private bool _holdClose = false;
        /// <summary>
        /// True once a point has been picked in stay mode. OnMode clears it, and RunStay refuses to
        /// run without it.
        /// </summary>
        private bool _hasPoint = false;
        private Vec3 _point;
        private UiText _text;

        /// <summary>
        /// Without an API the interface defaults to Arabic. The view raises TimeChanged to keep the
        /// slider in step and WorldPicked to deliver stay-mode clicks.
        /// </summary>
        public CollapseForm(AMSAPI api)
        {
            _api = api;
            _text = UiText.For(api == null ? AmsLanguage.Arabic : api.CurrentLanguage);
            Font = new Font("Segoe UI", 9.5f);
            Text = _text.Title;
            StartPosition = FormStartPosition.CenterScreen;
            Size = new Size(1180, 760);
            MinimumSize = new Size(860, 560);
            BackColor = Color.FromArgb(24, 26, 30);
            KeyPreview = true;

            _view = new RubbleView { Dock = DockStyle.Fill };
            _view.TimeChanged += OnViewTime;
            _view.WorldPicked += OnPicked;

            var panel = new Panel { Dock = DockStyle.Right, Width = 318, BackColor = Color.FromArgb(32, 34, 38), Padding = new Padding(12, 10, 12, 10) };
            if (api != null && api.IsRightToLeft)
                panel.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            var flow = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, BackColor = panel.BackColor };

            _read = MakeButton(_text.Read); _read.Click += (s, e) => ReloadFromModel();
            // One button serves both modes: in stay mode it runs the check unless the animation
            // plays, otherwise it toggles the animation.
            _play = MakeButton(_text.Play); _play.Click += (s, e) => { if (_modeStay.Checked && !_view.Playing) RunStay(); else TogglePlay(); };
            _modeFall = MakeRadio(_text.ModeFall, true); _modeStay = MakeRadio(_text.ModeStay, false);
            _modeFall.CheckedChanged += (s, e) => OnMode();
            _modeStay.CheckedChanged += (s, e) => OnMode();
            // Ranges (min, max, default, decimals): radius 0.5–80 with 3; live factor 0–1.5 with
            // 0.5; drop divisor 5–200 with 20 as a whole number; ratio limit 0.2–5 with 1.
            _radius = MakeNumber(0.5m, 80m, 3m, 1);
            _live = MakeNumber(0m, 1.5m, 0.5m, 2);
            _dropN = MakeNumber(5m, 200m, 20m, 0);
            _ratio = MakeNumber(0.2m, 5m, 1m, 2);
            _radiusCaption = MakeCaption(_text.Radius); _liveCaption = MakeCaption(_text.Live);
            _dropCaption = MakeCaption(_text.Drop); _ratioCaption = MakeCaption(_text.Ratio);
            // The four stay rows sit at tops 0, 32, 64 and 96, so y=128 puts the sphere checkbox
            // beneath them inside the 160-high panel.
            _sphere = MakeCheck(_text.Sphere, false); _sphere.Location = new Point(0, 128);
            // Toggling the sphere or changing the radius resends both values to the view at once.
            _sphere.CheckedChanged += (s, e) => PushSphere();
            _radius.ValueChanged += (s, e) => PushSphere();
            _stayPanel = new Panel { Width = 286, Height = 160, Visible = false, BackColor = panel.BackColor };
            AddStayRow(_stayPanel, _radiusCaption, _radius, 0);
            AddStayRow(_stayPanel, _liveCaption, _live, 32);
            AddStayRow(_stayPanel, _dropCaption, _dropN, 64);
            AddStayRow(_stayPanel, _ratioCaption, _ratio, 96);
            _stayPanel.Controls.Add(_sphere);

            _fit = MakeButton(_text.Fit); _fit.Click += (s, e) => _view.Fit();
            // Slider steps 0–1000 map onto view time 0–1, divided or multiplied by 1000 in OnTrack
            // and OnViewTime.
            _time = new TrackBar { Minimum = 0, Maximum = 1000, TickFrequency = 100, Width = 280, Height = 36, BackColor = panel.BackColor };
            _time.ValueChanged += OnTrack;
            _arch = MakeCheck(_text.Arch, true); _roofs = MakeCheck(_text.Roof, true);
            _seed = new NumericUpDown { Minimum = 1, Maximum = 9999, Value = 1, Width = 90, BackColor = Color.FromArgb(48, 50, 56), ForeColor = Color.WhiteSmoke };

            // Ten caption and value pairs. FillNumbers fills the values by index and ApplyLanguage
            // fills the captions.
            _captions = new Label[10]; _values = new Label[10];
            var grid = new TableLayoutPanel { Width = 286, Height = 250, ColumnCount = 2, BackColor = panel.BackColor };
            grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 62f));
            grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 38f));
            for (int i = 0; i < 10; i++)
            {
                _captions[i] = new Label { ForeColor = Color.FromArgb(214, 208, 196), AutoSize = true, Margin = new Padding(0, 3, 0, 3) };
                _values[i] = new Label { ForeColor = Color.White, AutoSize = true, Text = "—" };
                grid.Controls.Add(_captions[i], 0, i);
                grid.Controls.Add(_values[i], 1, i);
            }
            _status = new Label { ForeColor = Color.FromArgb(232, 196, 140), Width = 286, Height = 148, Text = "" };
            _hint = new Label { ForeColor = Color.FromArgb(150, 148, 140), Width = 286, Height = 120 };

            flow.Controls.Add(_read);
            flow.Controls.Add(_modeFall);
            flow.Controls.Add(_modeStay);
            flow.Controls.Add(_stayPanel);
            flow.Controls.Add(_play);
            flow.Controls.Add(_time);
            flow.Controls.Add(_fit);
            flow.Controls.Add(_arch);
            flow.Controls.Add(_roofs);
            var seedRow = new FlowLayoutPanel { Width = 286, Height = 32, FlowDirection = FlowDirection.LeftToRight, BackColor = panel.BackColor, WrapContents = false };
            var seedLabel = new Label { Text = _text.Seed, ForeColor = Color.FromArgb(214, 208, 196), AutoSize = true, Margin = new Padding(0, 6, 8, 0), Tag = "seed" };
            seedRow.Controls.Add(seedLabel); seedRow.Controls.Add(_seed);
            flow.Controls.Add(seedRow);
            flow.Controls.Add(grid);
            flow.Controls.Add(_status);
            flow.Controls.Add(_hint);
            panel.Controls.Add(flow);

            Controls.Add(_view);
            Controls.Add(panel);
            ApplyLanguage();
            // Unsubscribed in OnFormClosed.
            if (api != null) api.LanguageChanged += OnLanguage;
            KeyDown += OnKey;
        }

        /// <summary>
        /// Ignored while busy. If the read returns an error and no members, only the status changes
        /// and the previous simulation stays shown. If the read returns an error together with
        /// members, the simulation is still built and the error is shown afterwards.
        /// </summary>
        public void ReloadFromModel()
        {
            if (_busy) return;
            _busy = true; UseWaitCursor = true;
            try
            {
                var options = new ReadOptions { IncludeArchWalls = _arch.Checked, IncludeRoofs = _roofs.Checked };
                var result = ModelReader.Read(_api, options);
                if (!string.IsNullOrEmpty(result.Error) && result.Members.Count == 0) { _status.Text = result.Error; return; }
                var sim = CollapseEngine.Build(result.Members, (int)_seed.Value);
                _view.Simulation = sim;
                FillNumbers(result, sim);
                if (!string.IsNullOrEmpty(result.Error)) _status.Text = result.Error;
                else if (sim.Chunks.Length == 0) _status.Text = _text.Empty;
                else _status.Text = _text.Ready;
                if (_api != null)
                    _api.Log("Collapse sim: members=" + result.Members.Count.ToString() + " chunks=" + sim.Chunks.Length +
                             " solid=" + sim.SolidVolume.ToString("0.###", CultureInfo.InvariantCulture) +
                             " pile=" + sim.PileVolume.ToString("0.###", CultureInfo.InvariantCulture), LogLevel.Info);
                // The slider reset is muted so that OnTrack does not fire. The play caption is
                // then refreshed for the new simulation.
                _updatingTime = true; _time.Value = 0; _updatingTime = false; SetPlayCaption();
            }
            catch (Exception ex) { _status.Text = ex.Message; }
            finally { UseWaitCursor = false; _busy = false; }
        }

        /// <summary>
        /// Rows 0–6 show volume per member kind, row 7 the solid volume, row 8 the rubble-pile
        /// volume, and row 9 the pile height. The hint gets a counts line in front of the standing
        /// hint text.
        /// </summary>
        private void FillNumbers(ReadResult read, Simulation sim)
        {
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
            _values[9].Text = sim.PileHeight.ToString("0.00", CultureInfo.InvariantCulture) + " م";
            _hint.Text = _text.Counts(read, sim.Chunks.Length) + "\n" + _text.Hint;
        }

        /// <summary>
        /// Formats with two decimals and an invariant culture, so 3.5 shows as "3.50" whatever the
        /// system locale.
        /// </summary>
        private static string F(double v) { return v.ToString("0.00", CultureInfo.InvariantCulture); }

        /// <summary>
        /// While playing the button always offers Stop. Otherwise it offers Check in stay mode and
        /// Play in fall mode.
        /// </summary>
        private void SetPlayCaption()
        {
            if (_modeStay.Checked) _play.Text = _view.Playing ? _text.Stop : _text.Check;
            else _play.Text = _view.Playing ? _text.Stop : _text.Play;
        }

        private void TogglePlay()
        {
            if (_view.Playing) { _view.Stop(); SetPlayCaption(); }
            else { _view.Play(); SetPlayCaption(); }
        }

        /// <summary>
        /// A user drag stops playback and seeks the view. For example, slider value 250 sets time
        /// 0.25.
        /// </summary>
        private void OnTrack(object sender, EventArgs e)
        {
            if (_updatingTime) return;
            _view.Stop(); SetPlayCaption();
            _view.Time = _time.Value / 1000.0;
        }

        /// <summary>
        /// Mirrors view time onto the slider, for example 0.4567 becomes 457, clamped to 0–1000.
        /// The flag keeps this update from looping back through OnTrack.
        /// </summary>
        private void OnViewTime(double t)
        {
            _updatingTime = true;
            int v = (int)Math.Round(t * 1000.0);
            if (v < 0) v = 0;
            if (v > 1000) v = 1000;
            if (_time.Value != v) _time.Value = v;
            _updatingTime = false;
            SetPlayCaption();
        }

        private void OnKey(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Space)
            {
                // In stay mode Space only toggles the animation once a check has produced falling
                // chunks. Handled stops the key from also reaching the focused control.
                if (_modeStay.Checked) { if (_view.HasFallingDamage) TogglePlay(); }
                else TogglePlay();
                e.Handled = true;
            }
        }

        private void OnLanguage(object sender, LanguageChangedEventArgs e)
        {
            if (IsDisposed) return;
            // Queues ApplyLanguage on the form's UI thread rather than calling it directly.
            BeginInvoke(new Action(ApplyLanguage));
        }

        private void ApplyLanguage()
        {
            _text = UiText.For(_api == null ? AmsLanguage.Arabic : _api.CurrentLanguage);
            Text = _text.Title;
            _read.Text = _text.Read; SetPlayCaption(); _modeFall.Text = _text.ModeFall; _modeStay.Text = _text.ModeStay;
            _radiusCaption.Text = _text.Radius; _liveCaption.Text = _text.Live; _dropCaption.Text = _text.Drop; _ratioCaption.Text = _text.Ratio;
            _sphere.Text = _text.Sphere; _fit.Text = _text.Fit; _arch.Text = _text.Arch; _roofs.Text = _text.Roof;
            string[] lines = _text.Captions();
            for (int i = 0; i < lines.Length && i < _captions.Length; i++) _captions[i].Text = lines[i];
            // This replaces any counts line that FillNumbers put in front of the hint, until the
            // next reload.
            _hint.Text = _text.Hint;
        }

        private static Button MakeButton(string text)
        {
            return new Button { Text = text, Width = 280, Height = 32, FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(92, 72, 52), ForeColor = Color.White, Margin = new Padding(0, 0, 0, 6) };
        }

        /// <summary>
        /// Switching mode stops the animation, clears any damage, and forgets the picked point, so
        /// stay mode always starts from a fresh pick. Picking in the view is enabled only in stay
        /// mode.
        /// </summary>
        private void OnMode()
        {
            bool stay = _modeStay.Checked;
            _stayPanel.Visible = stay;
            _view.PickEnabled = stay;
            _view.Stop();
            _view.ClearDamage();
            _hasPoint = false;
            _play.Text = stay ? _text.Check : _text.Play;
            if (stay) _status.Text = _text.ClickBuilding;
            PushSphere();
        }

        private void PushSphere() { _view.SetSphere(_sphere.Checked, (double)_radius.Value); }

        /// <summary>
        /// Picks made outside stay mode are ignored. A new pick rewinds the slider and view to 0
        /// and moves the marker, and the status shows the picked coordinates.
        /// </summary>
        private void OnPicked(Vec3 point)
        {
            if (!_modeStay.Checked) return;
            _point = point;
            _hasPoint = true;
            _view.Stop();
            _updatingTime = true;
            _time.Value = 0;
            _updatingTime = false;
            _view.Time = 0.0;
            _view.ShowMarker(point);
            SetPlayCaption();
            _status.Text = _text.PointAt(point.X, point.Y, point.Z);
        }

        private void RunStay()
        {
            if (_busy) return;
            // Checks run in order: a picked point is needed, then a simulation with chunks. Each
            // failure only sets the status and leaves the flags untouched.
            if (!_hasPoint) { _status.Text = _text.ClickBuilding; return; }
            if (_view.Simulation == null || _view.Simulation.Chunks == null || _view.Simulation.Chunks.Length == 0) { _status.Text = _text.Empty; return; }
            _busy = true; _holdClose = true; UseWaitCursor = true;
            _status.Text = _text.Checking;
            try
            {
                // The form's inputs map onto the request: radius, live factor, drop divisor and
                // ratio limit, all converted from decimal to double.
                var request = new StayRequest { Point = _point, Radius = (double)_radius.Value, LiveFactor = (double)_live.Value, DropDivisor = (double)_dropN.Value, RatioLimit = (double)_ratio.Value };
                var result = StabilityCheck.Run(_api, request);
                ApplyStay(result, request.Radius);
            }
            finally { _holdClose = false; UseWaitCursor = false; _busy = false; }
        }

        /// <summary>
        /// Always rewinds first, then reads Detail codes in a fixed order. A "SNAP" prefix shows
        /// the rest of the text after those four characters. "SAVE", "EMPTY" and "NOLOAD" show only
        /// the marker. "SOLVER" still shows the zone. A "RESTORE" prefix shows no marker at all. An
        /// Error verdict shows its Detail, or a generic message when Detail is empty. Only after
        /// all of these does the zone appear with the verdict text.
        /// </summary>
        private void ApplyStay(StayResult stay, double radius)
        {
            _view.Stop();
            _updatingTime = true;
            _time.Value = 0;
            _updatingTime = false;
            _view.Time = 0.0;
            if (stay == null) { _status.Text = _text.CheckFailed; return; }
            if (stay.Detail != null && stay.Detail.StartsWith("SNAP")) { _status.Text = _text.SnapFailed + "\n" + stay.Detail.Substring(4).Trim(); _view.ShowMarker(_point); return; }
            if (stay.Detail == "SAVE") { _status.Text = _text.SaveFirst; _view.ShowMarker(_point); return; }
            if (stay.Detail == "EMPTY") { _status.Text = _text.ZoneEmpty; _view.ShowMarker(_point); return; }
            if (stay.Detail == "NOLOAD") { _status.Text = _text.NoGravity; _view.ShowMarker(_point); return; }
            if (stay.Detail == "SOLVER") { _status.Text = _text.SolverZone; ShowZoneOnly(stay, radius); SetPlayCaption(); return; }
            if (stay.Detail != null && stay.Detail.StartsWith("RESTORE")) { _status.Text = _text.RestoreFailed; return; }
            if (stay.Verdict == StayVerdict.Error) { _status.Text = string.IsNullOrEmpty(stay.Detail) ? _text.CheckFailed : stay.Detail; _view.ShowMarker(_point); return; }
            ShowZoneOnly(stay, radius);
            // A negative MaxRatio is shown as a dash instead of a number.
            string ratio = stay.MaxRatio < 0 ? "—" : stay.MaxRatio.ToString("0.00", CultureInfo.InvariantCulture);
            if (stay.Verdict == StayVerdict.Stands) _status.Text = _text.Stands(stay.RemovedFrames, stay.RemovedShells, stay.MaxDrop, stay.DropLimit, ratio, stay.LoadName, stay.Rounds, stay.LoadedMembers);
            else if (stay.Verdict == StayVerdict.Local) _status.Text = _text.Local(stay.RemovedFrames, stay.RemovedShells, stay.FailedFrames, stay.FailedShells, stay.MaxDrop, stay.DropLimit, ratio, stay.LoadName, stay.Rounds, stay.LoadedMembers);
            else _status.Text = _text.Global(stay.RemovedFrames, stay.RemovedShells, stay.MaxDrop, stay.DropLimit, ratio, stay.LoadName, stay.Rounds, stay.LoadedMembers);
            SetPlayCaption();
        }

        /// <summary>
        /// Role 0 marks a chunk as falling and role 2 marks it as staying. A chunk falls when its
        /// source member was removed or failed, or when FallAbove is set and the chunk starts at or
        /// above FallAboveZ. A chunk with SourceId 0 also falls when it starts within the radius,
        /// compared squared; for example, radius 3 gives a limit of 9. DebrisRest then places the
        /// chunks and playback starts only if something falls.
        /// </summary>
        private void ShowZoneOnly(StayResult stay, double radius)
        {
            var sim = _view.Simulation;
            var damage = new DamageView { HasMarker = true, Marker = _point, Role = new byte[sim.Chunks.Length] };
            double r2 = radius * radius;
            for (int i = 0; i < sim.Chunks.Length; i++)
            {
                var ch = sim.Chunks[i];
                if (ch == null) continue;
                bool re = stay.Removed.Contains(ch.SourceId) || (ch.SourceId == 0 && (ch.StartPos - _point).Length2 <= r2);
                bool fa = stay.Failed.Contains(ch.SourceId);
                bool fb = stay.FallAbove && ch.StartPos.Z >= stay.FallAboveZ;
                bool fall = re || fa || fb;
                damage.Role[i] = (byte)(fall ? 0 : 2);
            }
            DebrisRest.Place(sim, damage);
            _view.SetDamage(damage);
            if (_view.HasFallingDamage) _view.Play();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Cancels closing while a stability check is running, so the window cannot close
            // mid-check.
            if (_holdClose) { e.Cancel = true; return; }
            base.OnFormClosing(e);
        }

        private static RadioButton MakeRadio(string text, bool on)
        {
            return new RadioButton { Text = text, Checked = on, AutoSize = true, ForeColor = Color.FromArgb(232, 196, 140), Margin = new Padding(0, 2, 0, 2) };
        }

        private static Label MakeCaption(string text)
        {
            return new Label { Text = text, AutoSize = true, ForeColor = Color.FromArgb(214, 208, 196), Margin = new Padding(0, 6, 8, 0) };
        }

        /// <summary>
        /// Whole-number fields step by 1, and fields with decimals step by 0.1.
        /// </summary>
        private static NumericUpDown MakeNumber(decimal min, decimal max, decimal value, int decimals)
        {
            return new NumericUpDown { Minimum = min, Maximum = max, DecimalPlaces = decimals, Increment = decimals == 0 ? 1m : 0.1m, Value = value, Width = 72, BackColor = Color.FromArgb(48, 50, 56), ForeColor = Color.WhiteSmoke };
        }

        private static void AddStayRow(Panel panel, Label caption, NumericUpDown number, int top)
        {
            // The caption sits 4 pixels lower than its number box, and every box shares x=190.
            caption.Location = new Point(0, top + 4);
            number.Location = new Point(190, top);
            panel.Controls.Add(caption);
            panel.Controls.Add(number);
        }

        private static CheckBox MakeCheck(string text, bool on)
        {
            return new CheckBox { Text = text, Checked = on, AutoSize = true, ForeColor = Color.FromArgb(220, 214, 202), Margin = new Padding(0, 2, 0, 2) };
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Detaches from the host's language event so it no longer calls into the closed form.
            if (_api != null) _api.LanguageChanged -= OnLanguage;
            base.OnFormClosed(e);
        }
    }
}
