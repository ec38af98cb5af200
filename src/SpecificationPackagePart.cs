using System;
using System.IO;
using System.IO.Packaging;

namespace Autodesk.ProcessPower.PartsRepository.Specification
{
    #region enums
    /// <summary>
    /// This enum is used for the DisplayLegendNotesType property
    /// of the SpecTableType to test what part of a Specification Table has 
    /// the Legend Notes displayed.
    /// </summary>
    [System.Serializable]
    public enum DisplayLegendNotesType
    {
        /// <summary>
        /// Implicit values are 0, 1 and 2, so an unset field holds eAboveLegend, and reordering
        /// these members changes what any stored number means.
        /// </summary>
        eAboveLegend, //Display Legend notes Below Spec Table, Above Spec Table Legend
        eBelowLegend, //Display Legend notes Below Spec Table & Below Spec Table Legend
        eNoDisplay    //Do Not Display legend Notes
    }
    #endregion

    #region interfaces
    /// <summary>
    /// This interface specifies the function requirements for serializing and 
    /// deserializing Spec Table Rows which are SpecificationPackagePart parts.
    /// Implementers should read back exactly what ToStream writes for the same part.
    /// </summary>
    public interface SpecificationPackagePart
    {
        void ToStream(Stream stream);
        void FromStream(Stream stream);
    }
    #endregion
}
