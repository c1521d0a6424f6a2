// Stand-in for Managed DirectX 1.1 (namespace Microsoft.DirectX), which loads only on Windows.
// It holds only the math that the project calls, done for real with row vectors, as Direct3D does.
using System.IO;

namespace Microsoft.DirectX
{
    /// <summary>
    /// 4x4 matrix, rows first: a point is transformed as row vector * matrix
    /// </summary>
    public struct Matrix
    {
        public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

        public static Matrix Identity
        {
            get { return FromArray(new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 }); }
        }

        public static Matrix Translation(float offsetX, float offsetY, float offsetZ)
        {
            Matrix result = Identity;
            result.M41 = offsetX;
            result.M42 = offsetY;
            result.M43 = offsetZ;
            return result;
        }

        public static Matrix Scaling(float scaleX, float scaleY, float scaleZ)
        {
            Matrix result = Identity;
            result.M11 = scaleX;
            result.M22 = scaleY;
            result.M33 = scaleZ;
            return result;
        }

        public static Matrix operator *(Matrix left, Matrix right)
        {
            float[] a = left.ToArray(), b = right.ToArray(), product = new float[16];
            for (int i = 0; i < 16; i++)
                for (int k = 0; k < 4; k++)
                    product[i] += a[i / 4 * 4 + k] * b[k * 4 + i % 4];
            return FromArray(product);
        }

        internal static Matrix FromArray(float[] v)
        {
            return new Matrix { M11 = v[0], M12 = v[1], M13 = v[2], M14 = v[3], M21 = v[4], M22 = v[5], M23 = v[6], M24 = v[7],
                M31 = v[8], M32 = v[9], M33 = v[10], M34 = v[11], M41 = v[12], M42 = v[13], M43 = v[14], M44 = v[15] };
        }

        internal float[] ToArray()
        {
            return new float[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
        }
    }

    /// <summary>
    /// Vector of three floats
    /// </summary>
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float valueX, float valueY, float valueZ)
        {
            X = valueX;
            Y = valueY;
            Z = valueZ;
        }

        internal static Vector3 TransformCoordinate(Vector3 source, Matrix m)
        {
            float w = source.X * m.M14 + source.Y * m.M24 + source.Z * m.M34 + m.M44;
            return new Vector3((source.X * m.M11 + source.Y * m.M21 + source.Z * m.M31 + m.M41) / w,
                (source.X * m.M12 + source.Y * m.M22 + source.Z * m.M32 + m.M42) / w,
                (source.X * m.M13 + source.Y * m.M23 + source.Z * m.M33 + m.M43) / w);
        }
    }

    /// <summary>
    /// Stream of data handed out by Direct3D, such as the adjacency of a mesh
    /// </summary>
    public class GraphicsStream : MemoryStream
    {
        internal GraphicsStream(byte[] data) : base(data)
        {
        }
    }
}
