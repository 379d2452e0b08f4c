namespace MIBEZO
{
    /// <summary>
    /// Affine transform of the DXF reader. Rows 0..2 hold the linear part and row 3 the offset; a
    /// point is transformed as a row vector, so MatXMat(A, B) applies A first and then B.
    /// </summary>
    public class DXFMatrix
    {
        public float[,] data = new float[4, 3];

        /// <summary>
        /// A new matrix is the identity.
        /// </summary>
        public DXFMatrix()
        {
            IdentityMat();
        }

        /// <summary>
        /// Resets the matrix to the identity (unit scale, no offset).
        /// </summary>
        public void IdentityMat()
        {
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    data[i, j] = (i == j) ? 1f : 0f;
                }
            }
        }

        /// <summary>
        /// Product A·B: the transform of A followed by the transform of B.
        /// </summary>
        public static DXFMatrix MatXMat(DXFMatrix A, DXFMatrix B)
        {
            DXFMatrix result = new DXFMatrix();
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    float s = 0f;
                    for (int k = 0; k < 3; k++)
                    {
                        s += A.data[i, k] * B.data[k, j];
                    }
                    // The offset row of A is carried through B and B's offset is added once.
                    if (i == 3) s += B.data[3, j];
                    result.data[i, j] = s;
                }
            }
            return result;
        }

        /// <summary>
        /// Scales by S about the origin, then moves by P.
        /// </summary>
        public static DXFMatrix StdMat(SFPoint S, SFPoint P)
        {
            DXFMatrix result = new DXFMatrix();
            result.data[0, 0] = S.X;
            result.data[1, 1] = S.Y;
            result.data[2, 2] = S.Z;
            result.data[3, 0] = P.X;
            result.data[3, 1] = P.Y;
            result.data[3, 2] = P.Z;
            return result;
        }
    }
}
