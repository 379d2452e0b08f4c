using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// Central session hub for the shared column design UI.
    /// </summary>
    public static class ColumnDesignerSession
    {
        /// <summary>
        /// Last attached designer. It can go stale after disposal, so Active checks it before use.
        /// </summary>
        private static ColumnDesignerForm _active;

        /// <summary>Live designer instance (<see cref="ColumnDesignerForm"/> or subclass).</summary>
        public static ColumnDesignerForm Active
        {
            // Lookup order is the attached form, then an open form named "ColumnDesignerForm",
            // then any open designer or subclass. Returns null when none is open.
            get
            {
                if (_active != null && !_active.IsDisposed)
                    return _active;

                ColumnDesignerForm form = Application.OpenForms["ColumnDesignerForm"] as ColumnDesignerForm;
                if (form != null && !form.IsDisposed)
                    return form;

                // Fallback for designers whose Name differs from the class name.
                foreach (Form f in Application.OpenForms)
                {
                    if (f is ColumnDesignerForm designer && !designer.IsDisposed)
                        return designer;
                }

                return null;
            }
        }

        public static MainForm Main
        {
            get { return MainForm.TryGetMainForm(); }
        }

        /// <summary>
        /// A null form is ignored, so the current attachment stays.
        /// </summary>
        public static void Attach(ColumnDesignerForm form)
        {
            if (form == null)
                return;

            _active = form;
        }

        public static void Detach(ColumnDesignerForm form)
        {
            // Clears only when this exact instance is attached, so closing an older form cannot
            // detach a newer one.
            if (form != null && ReferenceEquals(_active, form))
                _active = null;
        }

        /// <summary>
        /// Try to get the active form; returns false if none is currently open.
        /// </summary>
        public static bool TryGet(out ColumnDesignerForm form)
        {
            form = Active;
            return form != null;
        }
    }
}
