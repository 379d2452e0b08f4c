/*
 * Finds the single beam designer window and its section window for the rest of the application.
 * Active prefers the form registered with Attach, then an open form whose Name is
 * BeamDesignerForm, then any open form of that type, skipping disposed ones at each step, so it
 * still finds a window if Attach was never called or the registered form was closed. Section
 * returns the active designer's own section form when it has one, otherwise an open form named
 * JaezSectionForm.
 */
using System;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// Single application entry point for the one active beam/column window.
    /// </summary>
    public static class BeamDesignerSession
    {
        private static BeamDesignerForm _active;

        public static BeamDesignerForm Active
        {
            get
            {
                if (_active != null && !_active.IsDisposed) return _active;
                var form = Application.OpenForms["BeamDesignerForm"] as BeamDesignerForm;
                if (form != null && !form.IsDisposed) return form;
                foreach (Form open in Application.OpenForms)
                {
                    var candidate = open as BeamDesignerForm;
                    if (candidate != null && !candidate.IsDisposed) return candidate;
                }
                return null;
            }
        }

        public static MainForm Main { get { return MainForm.TryGetMainForm(); } }

        public static JaezSectionForm Section
        {
            get
            {
                var beam = Active;
                if (beam != null)
                {
                    var dynamicSection = beam.DynamicSectionForm;
                    if (dynamicSection != null) return dynamicSection;
                }
                return Application.OpenForms["JaezSectionForm"] as JaezSectionForm;
            }
        }

        public static void Attach(BeamDesignerForm form)
        {
            if (form == null) return;
            _active = form;
        }

        public static void Detach(BeamDesignerForm form)
        {
            // Clears only when the registered form is the one detaching, so an older window that
            // closes late cannot unregister a newer one that already attached.
            if (form != null && ReferenceEquals(_active, form)) _active = null;
        }

        public static bool TryGet(out BeamDesignerForm form)
        {
            form = Active;
            return form != null;
        }
    }
}
