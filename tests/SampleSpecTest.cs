/*
 * Base class for tests that need real specification files. NewSpec writes a fresh, uniquely named
 * file from SampleSpec.sql plus optional extra SQL, opens it, and records the spec and its file.
 * Reopen swaps a spec for a new one on the same file. xUnit calls Dispose after each test, and
 * Dispose closes every recorded spec and deletes its file. Specs opened any other way are not
 * tracked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;
using Autodesk.ProcessPower.Common;
using Autodesk.ProcessPower.PartsRepository.Specification;

namespace PipePartsRepository.Tests
{
    /// <summary>
    /// Opens specifications made from example/SampleSpec.sql and deletes their files afterwards.
    /// </summary>
    public abstract class SampleSpecTest : IDisposable
    {
        /// <summary>
        /// Shared sizes; their values are never changed.
        /// </summary>
        protected static readonly NominalDiameter In2 = new NominalDiameter(2, "in");
        protected static readonly NominalDiameter In3 = new NominalDiameter(3, "in");
        protected static readonly NominalDiameter In4 = new NominalDiameter(4, "in");
        protected static readonly NominalDiameter In6 = new NominalDiameter(6, "in");
        protected static readonly NominalDiameter In8 = new NominalDiameter(8, "in");

        /// <summary>
        /// Maps each open spec to its file. Reopen needs the path, and Dispose needs both the spec
        /// and the path.
        /// </summary>
        private readonly Dictionary<PipePartSpecification, string> m_open = new Dictionary<PipePartSpecification, string>();

        /// <summary>Makes a spec file from the sample data and extra SQL, and opens it.</summary>
        protected PipePartSpecification NewSpec(string extraSql = "")
        {
            // A new GUID per call keeps specs, even within one test, from sharing a file.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pspx");
            // With pooling off, disposing the connection releases the file, so the spec can open
            // it and Dispose can delete it.
            using (SqliteConnection conn = new SqliteConnection("Data Source=" + file + ";Pooling=False"))
            {
                conn.Open();
                SqliteCommand cmd = conn.CreateCommand();
                // SampleSpec.sql is read from the working directory. The extra SQL is appended, so
                // its inserts run in the same batch after the sample data.
                cmd.CommandText = File.ReadAllText("SampleSpec.sql") + extraSql;
                cmd.ExecuteNonQuery();
            }
            return Open(file);
        }

        /// <summary>Closes the spec and opens its file again.</summary>
        protected PipePartSpecification Reopen(PipePartSpecification spec)
        {
            // Throws KeyNotFoundException for a spec that was not opened here.
            string file = m_open[spec];
            spec.Close();
            // The old entry is removed so that Dispose does not close it again. Open adds a new
            // entry for the same file.
            m_open.Remove(spec);
            return Open(file);
        }

        private PipePartSpecification Open(string file)
        {
            PipePartSpecification spec = new PipePartSpecification(file);
            m_open.Add(spec, file);
            return spec;
        }

        public void Dispose()
        {
            foreach (KeyValuePair<PipePartSpecification, string> open in m_open)
            {
                // The spec is closed before its file is deleted.
                open.Key.Close();
                File.Delete(open.Value);
            }
        }
    }
}
