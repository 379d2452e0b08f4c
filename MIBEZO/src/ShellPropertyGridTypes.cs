using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Offers the section names that fit the shell being edited: wall sections for walls (type
    /// 2), footing sections for footings (type 4), slab sections for every other type.
    /// </summary>
    public sealed class ShellSectionNameConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return true; }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            ShellAssignmentsPropertyModel model = context == null ? null : context.Instance as ShellAssignmentsPropertyModel;
            int shellType = model != null ? model.ShellType : 1;
            List<string> names = new List<string>();
            if (shellType == 2)
            {
                for (int i = 1; i <= Wall.Number; i++)
                {
                    StructuralWall w;
                    if (WallStoreAccess.TryGetWall(i, out w) && w != null && !string.IsNullOrEmpty(w.Name)) names.Add(w.Name);
                }
            }
            else if (shellType == 4)
            {
                for (int i = 1; i <= Footing.Number; i++)
                {
                    StructuralFooting f;
                    if (FootingStoreAccess.TryGetFooting(i, out f) && f != null && !string.IsNullOrEmpty(f.Name)) names.Add(f.Name);
                }
            }
            else
            {
                for (int i = 1; i <= Slab.Number; i++)
                {
                    StructuralSlab sl;
                    if (SlabStoreAccess.TryGetSlab(i, out sl) && sl != null && !string.IsNullOrEmpty(sl.Name)) names.Add(sl.Name);
                }
            }
            return new StandardValuesCollection(names);
        }
    }

    /// <summary>
    /// Offers "None" and the defined pier labels. Not exclusive, so a new label can be typed.
    /// </summary>
    public sealed class ShellPierLabelConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return false; }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            List<string> names = new List<string>();
            names.Add("None");
            foreach (string name in PierLabelCatalog.Names)
            {
                if (!string.IsNullOrEmpty(name) && !names.Contains(name)) names.Add(name);
            }
            return new StandardValuesCollection(names);
        }
    }

    /// <summary>
    /// Offers the "no spring" label in the current language followed by the names of the defined
    /// area springs.
    /// </summary>
    public sealed class ShellAreaSpringNameConverter : StringConverter
    {
        /// <summary>The text shown for "no spring" in the current language.</summary>
        public static string NoneLabel()
        {
            return UiLang.T("None", "بلا", "Нет");
        }

        /// <summary>
        /// True for an empty value and for "no spring" in any of the languages, so a value chosen
        /// under another language still reads as none.
        /// </summary>
        public static bool IsNone(string value)
        {
            return string.IsNullOrEmpty(value) || value == "None" || value == "بلا" || value == "Нет" || value == "لا";
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return true; }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            List<string> names = new List<string>();
            names.Add(NoneLabel());
            for (int i = 1; i <= AreaSpring.Number; i++)
            {
                StructuralAreaSpring sp;
                if (SpringStoreAccess.TryGetAreaSpring(i, out sp) && sp != null && !string.IsNullOrEmpty(sp.Name))
                    names.Add(sp.Name);
            }
            return new StandardValuesCollection(names);
        }
    }

    /// <summary>
    /// Opens the shell edge releases dialog from the property grid. The dialog writes the
    /// releases itself; afterwards the summary text is rebuilt from the model.
    /// </summary>
    public sealed class ShellEdgeReleasesUiEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService svc = provider == null ? null
                : provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            using (ShellEdgeReleasesForm form = new ShellEdgeReleasesForm())
            {
                if (svc != null)
                    svc.ShowDialog(form);
                else
                    form.ShowDialog();
            }

            ShellAssignmentsPropertyModel model = context == null ? null : context.Instance as ShellAssignmentsPropertyModel;
            if (model == null)
                return value;
            model.RefreshEdgeReleasesSummary();
            return model.EdgeReleases;
        }
    }
}
