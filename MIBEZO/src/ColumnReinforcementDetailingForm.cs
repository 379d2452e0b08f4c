/*
 * Column designer subclass built with base(true) and named like its base, so lookups by that name
 * find it.
 */
using System.Windows.Forms;

namespace MIBEZO
{
    public sealed class ColumnReinforcementDetailingForm : ColumnDesignerForm
    {
        public ColumnReinforcementDetailingForm() : base(true)
        {
            Name = "ColumnDesignerForm";
        }
    }
}
