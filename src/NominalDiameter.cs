using System;

namespace Autodesk.ProcessPower.Common
{
    /// <summary>
    /// A nominal pipe size in inches ("in") or millimetres ("mm").
    /// </summary>
    [Serializable]
    public struct NominalDiameter : IComparable<NominalDiameter>
    {
        public enum Unit
        {
            Inch,
            Millimeter
        }

        private const string Inches = "in";
        private const string Millimeters = "mm";

        /// <summary>
        /// The standard NPS to DN pairs.
        /// </summary>
        private static readonly double[,] s_npsToDn =
        {
            { 0.5, 15 }, { 0.75, 20 }, { 1, 25 }, { 1.25, 32 }, { 1.5, 40 }, { 2, 50 }, { 2.5, 65 },
            { 3, 80 }, { 4, 100 }, { 5, 125 }, { 6, 150 }, { 8, 200 }, { 10, 250 }, { 12, 300 },
            { 14, 350 }, { 16, 400 }, { 18, 450 }, { 20, 500 }, { 24, 600 }
        };

        private double m_value;
        private string m_units;

        public NominalDiameter(double value, string units)
        {
            m_value = value;
            m_units = units;
        }

        /// <summary>
        /// The size with no units.
        /// </summary>
        public static NominalDiameter Null
        {
            get { return new NominalDiameter(); }
        }

        public double Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        public string Units
        {
            get { return m_units; }
            set { m_units = value; }
        }

        public Unit EUnits
        {
            get { return m_units == Millimeters ? Unit.Millimeter : Unit.Inch; }
        }

        public bool IsNull
        {
            get { return m_units == null; }
        }

        /// <summary>
        /// Returns the same nominal size in the given units, or in the other of inches and
        /// millimetres when units is null; Null when the size has no standard pair.
        /// </summary>
        public NominalDiameter GetAlternativeND(string units)
        {
            if (units == null)
                units = (EUnits == Unit.Inch) ? Millimeters : Inches;
            if (units == m_units)
                return this;
            int from = (EUnits == Unit.Inch) ? 0 : 1;
            for (int i = 0; i < s_npsToDn.GetLength(0); i++)
            {
                if (s_npsToDn[i, from] == m_value)
                    return new NominalDiameter(s_npsToDn[i, 1 - from], units);
            }
            return Null;
        }

        /// <summary>
        /// Sizes in other units are compared through their standard pair, or at 25.4 mm to the
        /// inch where they have none.
        /// </summary>
        public int CompareTo(NominalDiameter other)
        {
            if (other.m_units != m_units)
            {
                NominalDiameter alternative = other.GetAlternativeND(m_units);
                if (alternative.IsNull)
                    alternative = new NominalDiameter(
                        (EUnits == Unit.Millimeter) ? other.m_value * 25.4 : other.m_value / 25.4, m_units);
                other = alternative;
            }
            return m_value.CompareTo(other.m_value);
        }

        public override bool Equals(object obj)
        {
            return (obj is NominalDiameter) && ((NominalDiameter)obj).m_value == m_value &&
                ((NominalDiameter)obj).m_units == m_units;
        }

        public override int GetHashCode()
        {
            return m_value.GetHashCode() ^ (m_units == null ? 0 : m_units.GetHashCode());
        }

        public override string ToString()
        {
            return m_value + " " + m_units;
        }
    }
}
