// Stand-in for the CAD host's geometry types: points and a 4x4 matrix, as plain values.
using System;
using System.Linq;

namespace Autodesk.AutoCAD.Geometry
{
    [Serializable]
    public struct Point2d
    {
        public Point2d(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
    }

    [Serializable]
    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public struct Matrix3d
    {
        readonly double[] m_data;

        /// <summary>The 16 values row by row.</summary>
        public Matrix3d(double[] data) { m_data = (double[])data.Clone(); }

        public static Matrix3d Identity
        {
            get { return new Matrix3d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 }); }
        }

        public double[] ToArray() { return (double[])m_data.Clone(); }
        /// <summary>
        /// This stub compares the 16 values exactly, unlike AutoCAD, whose IsEqualTo allows for the
        /// global tolerance.
        /// </summary>
        public bool IsEqualTo(Matrix3d other) { return m_data.SequenceEqual(other.m_data); }
    }
}
