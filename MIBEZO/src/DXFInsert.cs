/*
 * Represents a DXF block insert. ReadProperty links the named block (code 2), the X and Y scale
 * (41/42) and the colour (62). Loaded builds a transform placed at the insertion point. Invoke
 * points the shared iteration parameters and Converter.FParams at this insert's matrix, scale and
 * itself, iterates the block's entities, and then reassigns both from the value saved beforehand.
 */
using System;
using System.Drawing;

namespace MIBEZO
{
    public class DXFInsert : DXFVisibleEntity
    {
        public DXFInsert owner;
        public DXFBlock FBlock;
        public SFPoint Scale;
        public Color color;
        public float angle;
        public double sin;
        public double cos;

        public DXFMatrix Matrix
        {
            get
            {
                return matrix;
            }
            set
            {
                matrix = value;
            }
        }

        private DXFMatrix matrix = new DXFMatrix();

        public DXFInsert()
        {
            // Defaults of 1 leave the block unscaled when codes 41 or 42 are absent.
            Scale.X = Scale.Y = 1;
            Matrix.IdentityMat();
        }

        public void SetAngle(double Value)
        {
            angle = (float)Value;
            // Value is in degrees; its sine and cosine are cached after conversion with
            // DXFConst.Radian.
            sin = Math.Sin(DXFConst.Radian(Value));
            cos = Math.Cos(DXFConst.Radian(Value));
        }

        public override void Invoke(CADEntityProc Proc, CADIterate Params)
        {
            // A matrix is ensured on Params even when there is no block to iterate.
            if (Params.matrix == null) Params.matrix = new DXFMatrix();
            if (FBlock == null) return;
            CADIterate a = Params;
            Params.matrix = matrix;
            Params.Scale = Scale;
            Params.Insert = this;
            Converter.FParams = Params;
            FBlock.Iterate(Proc, Params);
            Converter.FParams = a;
            Params = a;
            owner = Params.Insert;
        }

        public override void ReadProperty()
        {
            switch (Converter.FCode)
            {
                case 2:
                    FBlock = Converter.FindBlock(Converter.FValue);
                    break;
                case 41:
                    Scale.X = Converter.FloatValue();
                    break;
                case 42:
                    Scale.Y = Converter.FloatValue();
                    break;
                case 62:
                    color = CADImage.IntToColor(Convert.ToInt32(Converter.FValue, Converter.N));
                    break;
                default:
                    base.ReadProperty();
                    break;
            }
        }

        public override void Loaded()
        {
            matrix = new DXFMatrix();
            // Built with unit scale and Point1, so Scale read from codes 41/42 is not part of this
            // matrix.
            matrix = DXFMatrix.MatXMat(matrix, DXFMatrix.StdMat(new SFPoint(1, 1, 1), Point1));
        }
    }
}
