/*
 * Registers the collapse simulation tool with the host and keeps at most one floating CollapseForm
 * open. The host API arrives through Initialize, or through OnLoaded when the context carries a
 * host; CanExecute stays false until one of these has set it. Execute either creates the form or
 * restores the existing one, and it reloads the model every time. Shutdown closes the form and
 * forgets it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO;

namespace DRADEREX.AddIns.CollapseSim
{
    [AddIn(
        "Collapse Simulation",
        Description = "Reads the open model and draws a collapsed building with rubble-pile volume.",
        Version = "1.0.0", Author = "AMS", Category = "Tools", MinApiVersion = "2.12",
        Id = "AMS.AddIns.CollapseSim", Order = 40)]
    public sealed class CollapseAddIn : IAddInV2, IAddIn, IAddInLocalized
    {
        private AMSAPI _api;
        private CollapseForm _form;

        public string Name { get { return "Collapse Simulation"; } }
        public string Description
        { get { return "Reads the open model and draws a collapsed building with rubble-pile volume."; } }
        public string Version { get { return "1.0.0"; } }
        public string Author { get { return "AMS"; } }
        public Image Icon { get { return null; } }

        public void Initialize(AMSAPI api) { _api = api; }

        public void OnLoaded(IAddInContext context)
        {
            // A host supplied in the load context replaces any API passed earlier to Initialize.
            if (context != null && context.Host != null) _api = context.Host;
            if (context != null) context.Log("Collapse simulation add-in loaded.", LogLevel.Info);
        }

        public bool CanExecute() { return _api != null; }

        /// <summary>
        /// Arabic and Russian get translated names, and every other language falls back to English.
        /// </summary>
        public AddInDisplayInfo GetDisplayInfo(AmsLanguage language)
        {
            if (language == AmsLanguage.Arabic)
                return new AddInDisplayInfo { Name = "محاكاة انهيار المبنى", Description = "قراءة الموديل ورسم المبنى المتهدم مع حجم كومة الركام", Category = "أدوات" };
            if (language == AmsLanguage.Russian)
                return new AddInDisplayInfo { Name = "Моделирование обрушения", Description = "Чтение модели и объём завала", Category = "Инструменты" };
            return new AddInDisplayInfo { Name = "Collapse Simulation", Description = "Reads the open model and draws a collapsed building with rubble-pile volume.", Category = "Tools" };
        }

        public void Execute()
        {
            // A modeless form that has been closed is disposed, so a fresh one is built after the
            // user closes the window.
            if (_form == null || _form.IsDisposed)
            {
                _form = new CollapseForm(_api);
                Form owner = null;
                // Parents the form to the first open MainForm so it stays with the main window. If
                // none is open, it is shown without an owner.
                foreach (Form f in Application.OpenForms)
                    if (f is MainForm) { owner = f; break; }
                if (owner == null) _form.Show();
                else _form.Show(owner);
            }
            else
            {
                if (_form.WindowState == FormWindowState.Minimized) _form.WindowState = FormWindowState.Normal;
                _form.BringToFront();
            }
            // Runs on both paths, so reopening the tool picks up edits made to the model since the
            // last run.
            _form.ReloadFromModel();
        }

        public void Shutdown()
        {
            // The reference is cleared even when the form was already disposed, so the next
            // Execute builds a new form.
            if (_form != null && !_form.IsDisposed) _form.Close();
            _form = null;
        }
    }
}
