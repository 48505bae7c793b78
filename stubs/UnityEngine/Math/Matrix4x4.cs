// Stand-in for UnityEngine.Matrix4x4 (Unity engine): real 4x4 transform matrix maths.
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace UnityEngine
{
    [Serializable]
    public struct Matrix4x4
    {
        public float m00, m10, m20, m30;
        public float m01, m11, m21, m31;
        public float m02, m12, m22, m32;
        public float m03, m13, m23, m33;

        public Matrix4x4(Vector4 column0, Vector4 column1, Vector4 column2, Vector4 column3)
        {
            m00 = column0.x; m10 = column0.y; m20 = column0.z; m30 = column0.w;
            m01 = column1.x; m11 = column1.y; m21 = column1.z; m31 = column1.w;
            m02 = column2.x; m12 = column2.y; m22 = column2.z; m32 = column2.w;
            m03 = column3.x; m13 = column3.y; m23 = column3.z; m33 = column3.w;
        }

        public float this[int row, int column]
        {
            get => this[row + column * 4];
            set => this[row + column * 4] = value;
        }

        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return m00;
                    case 1: return m10;
                    case 2: return m20;
                    case 3: return m30;
                    case 4: return m01;
                    case 5: return m11;
                    case 6: return m21;
                    case 7: return m31;
                    case 8: return m02;
                    case 9: return m12;
                    case 10: return m22;
                    case 11: return m32;
                    case 12: return m03;
                    case 13: return m13;
                    case 14: return m23;
                    case 15: return m33;
                    default: throw new IndexOutOfRangeException("Invalid matrix index!");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: m00 = value; break;
                    case 1: m10 = value; break;
                    case 2: m20 = value; break;
                    case 3: m30 = value; break;
                    case 4: m01 = value; break;
                    case 5: m11 = value; break;
                    case 6: m21 = value; break;
                    case 7: m31 = value; break;
                    case 8: m02 = value; break;
                    case 9: m12 = value; break;
                    case 10: m22 = value; break;
                    case 11: m32 = value; break;
                    case 12: m03 = value; break;
                    case 13: m13 = value; break;
                    case 14: m23 = value; break;
                    case 15: m33 = value; break;
                    default: throw new IndexOutOfRangeException("Invalid matrix index!");
                }
            }
        }

        public static Matrix4x4 zero => new Matrix4x4();

        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f };

        [JsonIgnore]
        public Matrix4x4 inverse => Inverse(this);

        public Vector4 GetRow(int index) => new Vector4(this[index, 0], this[index, 1], this[index, 2], this[index, 3]);

        /// <summary>
        /// Only the 3x4 form exists here, with no perspective divide; Unity also offers
        /// MultiplyPoint, which divides by the projected w.
        /// </summary>
        public Vector3 MultiplyPoint3x4(Vector3 point)
        {
            return new Vector3(
                m00 * point.x + m01 * point.y + m02 * point.z + m03,
                m10 * point.x + m11 * point.y + m12 * point.z + m13,
                m20 * point.x + m21 * point.y + m22 * point.z + m23);
        }

        public Vector3 MultiplyVector(Vector3 vector)
        {
            return new Vector3(
                m00 * vector.x + m01 * vector.y + m02 * vector.z,
                m10 * vector.x + m11 * vector.y + m12 * vector.z,
                m20 * vector.x + m21 * vector.y + m22 * vector.z);
        }

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            float x = q.x, y = q.y, z = q.z, w = q.w;
            var m = new Matrix4x4();
            m.m00 = (1f - 2f * (y * y + z * z)) * s.x;
            m.m10 = 2f * (x * y + w * z) * s.x;
            m.m20 = 2f * (x * z - w * y) * s.x;
            m.m01 = 2f * (x * y - w * z) * s.y;
            m.m11 = (1f - 2f * (x * x + z * z)) * s.y;
            m.m21 = 2f * (y * z + w * x) * s.y;
            m.m02 = 2f * (x * z + w * y) * s.z;
            m.m12 = 2f * (y * z - w * x) * s.z;
            m.m22 = (1f - 2f * (x * x + y * y)) * s.z;
            m.m03 = pos.x;
            m.m13 = pos.y;
            m.m23 = pos.z;
            m.m33 = 1f;
            return m;
        }

        public static Matrix4x4 Perspective(float fov, float aspect, float zNear, float zFar)
        {
            // OpenGL convention: camera looks down -Z, depth maps to [-1, 1].
            var f = 1f / (float)Math.Tan(fov * Mathf.Deg2Rad * 0.5f);
            var depth = zNear - zFar;
            var m = new Matrix4x4();
            m.m00 = f / aspect;
            m.m11 = f;
            m.m22 = (zFar + zNear) / depth;
            m.m23 = 2f * zFar * zNear / depth;
            m.m32 = -1f;
            return m;
        }

        public static Matrix4x4 LookAt(Vector3 from, Vector3 to, Vector3 up)
        {
            // Object-to-world matrix placed at from with its Z axis toward to.
            var forward = (to - from).normalized;
            if (forward == Vector3.zero)
            {
                forward = Vector3.forward;
            }
            var right = Vector3.Cross(up, forward).normalized;
            if (right == Vector3.zero)
            {
                right = Vector3.Cross(Mathf.Abs(forward.y) < 0.9f ? Vector3.up : Vector3.right, forward).normalized;
            }
            var newUp = Vector3.Cross(forward, right);
            return new Matrix4x4(
                new Vector4(right.x, right.y, right.z, 0f),
                new Vector4(newUp.x, newUp.y, newUp.z, 0f),
                new Vector4(forward.x, forward.y, forward.z, 0f),
                new Vector4(from.x, from.y, from.z, 1f));
        }

        public static Matrix4x4 Inverse(Matrix4x4 m)
        {
            var a = new double[16];
            for (var i = 0; i < 16; i++)
            {
                a[i] = m[i];
            }
            // Cofactor expansion; a is column-major, so a[r + 4c] is row r, column c.
            double A(int r, int c) => a[r + 4 * c];
            var s0 = A(0, 0) * A(1, 1) - A(1, 0) * A(0, 1);
            var s1 = A(0, 0) * A(1, 2) - A(1, 0) * A(0, 2);
            var s2 = A(0, 0) * A(1, 3) - A(1, 0) * A(0, 3);
            var s3 = A(0, 1) * A(1, 2) - A(1, 1) * A(0, 2);
            var s4 = A(0, 1) * A(1, 3) - A(1, 1) * A(0, 3);
            var s5 = A(0, 2) * A(1, 3) - A(1, 2) * A(0, 3);
            var c5 = A(2, 2) * A(3, 3) - A(3, 2) * A(2, 3);
            var c4 = A(2, 1) * A(3, 3) - A(3, 1) * A(2, 3);
            var c3 = A(2, 1) * A(3, 2) - A(3, 1) * A(2, 2);
            var c2 = A(2, 0) * A(3, 3) - A(3, 0) * A(2, 3);
            var c1 = A(2, 0) * A(3, 2) - A(3, 0) * A(2, 2);
            var c0 = A(2, 0) * A(3, 1) - A(3, 0) * A(2, 1);
            var det = s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0;
            if (Math.Abs(det) < 1e-30)
            {
                return zero;
            }
            var invDet = 1.0 / det;
            var r = new Matrix4x4();
            r[0, 0] = (float)((A(1, 1) * c5 - A(1, 2) * c4 + A(1, 3) * c3) * invDet);
            r[0, 1] = (float)((-A(0, 1) * c5 + A(0, 2) * c4 - A(0, 3) * c3) * invDet);
            r[0, 2] = (float)((A(3, 1) * s5 - A(3, 2) * s4 + A(3, 3) * s3) * invDet);
            r[0, 3] = (float)((-A(2, 1) * s5 + A(2, 2) * s4 - A(2, 3) * s3) * invDet);
            r[1, 0] = (float)((-A(1, 0) * c5 + A(1, 2) * c2 - A(1, 3) * c1) * invDet);
            r[1, 1] = (float)((A(0, 0) * c5 - A(0, 2) * c2 + A(0, 3) * c1) * invDet);
            r[1, 2] = (float)((-A(3, 0) * s5 + A(3, 2) * s2 - A(3, 3) * s1) * invDet);
            r[1, 3] = (float)((A(2, 0) * s5 - A(2, 2) * s2 + A(2, 3) * s1) * invDet);
            r[2, 0] = (float)((A(1, 0) * c4 - A(1, 1) * c2 + A(1, 3) * c0) * invDet);
            r[2, 1] = (float)((-A(0, 0) * c4 + A(0, 1) * c2 - A(0, 3) * c0) * invDet);
            r[2, 2] = (float)((A(3, 0) * s4 - A(3, 1) * s2 + A(3, 3) * s0) * invDet);
            r[2, 3] = (float)((-A(2, 0) * s4 + A(2, 1) * s2 - A(2, 3) * s0) * invDet);
            r[3, 0] = (float)((-A(1, 0) * c3 + A(1, 1) * c1 - A(1, 2) * c0) * invDet);
            r[3, 1] = (float)((A(0, 0) * c3 - A(0, 1) * c1 + A(0, 2) * c0) * invDet);
            r[3, 2] = (float)((-A(3, 0) * s3 + A(3, 1) * s1 - A(3, 2) * s0) * invDet);
            r[3, 3] = (float)((A(2, 0) * s3 - A(2, 1) * s1 + A(2, 2) * s0) * invDet);
            return r;
        }

        public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
        {
            var result = new Matrix4x4();
            for (var row = 0; row < 4; row++)
            {
                for (var column = 0; column < 4; column++)
                {
                    var sum = 0f;
                    for (var k = 0; k < 4; k++)
                    {
                        sum += lhs[row, k] * rhs[k, column];
                    }
                    result[row, column] = sum;
                }
            }
            return result;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture,
                "{0:F5}\t{1:F5}\t{2:F5}\t{3:F5}\n{4:F5}\t{5:F5}\t{6:F5}\t{7:F5}\n{8:F5}\t{9:F5}\t{10:F5}\t{11:F5}\n{12:F5}\t{13:F5}\t{14:F5}\t{15:F5}\n",
                m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33);
        }
    }
}
