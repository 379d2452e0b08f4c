/*
 * Asks the user, in the interface language, whether to place the current column's shop drawing on
 * a drawing sheet. On a yes, it passes selectedAamood to SheetColumnDesignPlacement.PlaceOnSheet
 * and shows any exception's message as a warning.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO;
using ETABSv1;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using CsvHelper;
using NetTopologySuite.Geometries;
using NetTopologySuite.Mathematics;
using NetTopologySuite.Operation.Union;
using Size = System.Drawing.Size;
using NetTopologySuite.IO;

namespace MIBEZO
{
    public partial class ColumnDesignerForm : Form
    {
        private void TryOfferPlaceColumnOnSheet()
        {
            // Returns without prompting when selectedAamood is zero or negative.
            if (selectedAamood < 1)
                return;
            // Language 1 gives the Arabic prompt, 2 the Russian one, and any other value falls
            // back to English.
            string q = Myglobals.TheLanguage == 1 ? "وضع تفريد العمود على لوحة رسم؟" : Myglobals.TheLanguage == 2 ? "Разместить армирование колонны на чертежном листе?" : "Place column shop drawing on a drawing sheet?";
            if (MessageBox.Show(this, q, "AMS", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            try
            {
                SheetColumnDesignPlacement.PlaceOnSheet(selectedAamood, null, true);
            }
            catch (Exception ex)
            {
                // Only the exception message is shown, and the exception does not propagate out of
                // this method.
                MessageBox.Show(this, ex.Message, "AMS", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
