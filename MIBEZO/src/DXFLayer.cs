/*
 * Reads a DXF layer entry (flags 70, name 2, colour 62) and, on Loaded, appends it to the global
 * LayerObject tables unless a layer of the same name is already registered. Other group codes are
 * ignored and are not passed to the base.
 */
using System;
using System.Windows.Forms;

namespace MIBEZO
{
    public class DXFLayer : DXFEntity
    {
        public System.Drawing.Color color = DXFConst.clByLayer;
        public byte flags;
        public string name = "";
        public bool visible;

        public override void ReadProperty()
        {
            switch (Converter.FCode)
            {
                case 70:
                    flags = (byte)Converter.FloatValue();
                    return;
                case 2:
                    // A missing value becomes empty so name comparisons in Loaded still work.
                    name = Converter.FValue ?? "";
                    return;
                case 62:
                    color = CADImage.IntToColor(Convert.ToInt32(Converter.FValue, Converter.N));
                    return;
            }
        }

        public override void Loaded()
        {
            int found = 0;
            // Scans entries 1 to Number, so for duplicate names the first registration wins.
            for (int i = 1; i <= LayerObject.Number; i++)
            {
                if (LayerObject.Name[i] == name)
                {
                    found = 1;
                    break;
                }
            }
            if (found == 0)
            {
                // Bit 1 of the flags hides the layer. For example, flags 1 or 5 make it invisible,
                // while 0 or 4 keep it visible.
                if ((flags & 1) == 0) visible = true; else visible = false;
                LayerObject.Number++;
                LayerObject.Name[LayerObject.Number] = name;
                LayerObject.ColorName[LayerObject.Number] = color.Name;
                LayerObject.Enabled[LayerObject.Number] = true;
                LayerObject.Visible[LayerObject.Number] = visible;
            }
        }
    }
}
