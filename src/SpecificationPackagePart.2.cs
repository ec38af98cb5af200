using System.IO;
using System.Xml.Serialization;

namespace Autodesk.ProcessPower.PartsRepository.Specification
{
    /// <summary>
    /// Implementers should read back exactly what ToStream writes for the same part.
    /// </summary>
    public interface SpecificationPackagePart {
        void ToStream(Stream stream);
        void FromStream(Stream stream);
    }
}
