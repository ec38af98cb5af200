using System;
using System.Collections.Generic;
using System.IO;

using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.Common;

namespace Autodesk.ProcessPower.PartsRepository.Specification
{
    /// <summary>
    /// A piping specification: its parts in a SQLite file, with its branch table, user notes, part
    /// family priorities and alias names.
    /// </summary>
    public class PipePartSpecification : PartsRepository
    {
        public const string PropCatalogId = "CatalogId";

        private const string BranchTablePart = "BranchTable";
        private const string SpecNotesPart = "SpecNotes";

        // Operation codes are told apart by number alone, so no two enums share a value.
        public enum NotesOperation : short
        {
            NotesOperationNoteCreated = 1,
            NotesOperationNoteRemoved = 2,
            NotesOperationNoteModified = 3
        }

        public enum BranchOperation : short
        {
            BranchOperationBranchCreated = 11,
            BranchOperationBranchRemoved = 12
        }

        public enum PartPrioritesOperation : short
        {
            PartPrioritesOperationPartPriorityCreated = 21,
            PartPrioritesOperationPartPriorityModified = 22,
            PartPrioritesOperationPartPriorityRemoved = 23
        }

        public enum AliasNameOperation : short
        {
            AliasNameOperationAliasNameCreated = 31,
            AliasNameOperationAliasNameModified = 32,
            AliasNameOperationAliasNameRemoved = 33
        }

        private SpecNotes m_notes;
        private SpecBranchTable m_btable;
        private PartPriorities m_priorities;
        private SpecSettings m_settings;

        /// <summary>
        /// Opens the specification file, adding the tables it keeps its own data in where they are
        /// missing, and loads the stored notes and branch table.
        /// </summary>
        public PipePartSpecification(string fileName)
            : base(new PnPDatabase(fileName))
        {
            Database.Execute(
                "CREATE TABLE IF NOT EXISTS PnPBase(PnPID INTEGER PRIMARY KEY, PnPClassName TEXT);" +
                "CREATE TABLE IF NOT EXISTS Port(PnPID INTEGER PRIMARY KEY, PartId INTEGER, NominalDiameter REAL, NominalUnit TEXT);" +
                "CREATE TABLE IF NOT EXISTS PackagePart(Name TEXT PRIMARY KEY, Content BLOB);");
            m_notes = new SpecNotes(this);
            m_btable = new SpecBranchTable(this);
            m_priorities = new PartPriorities(this);
            m_settings = new SpecSettings(this);
            LoadSpecNotes();
            LoadBranchTable();
            ClearUndoLog();
        }

        public SpecNotes Notes
        {
            get { return m_notes; }
        }

        public SpecBranchTable BranchTable
        {
            get { return m_btable; }
        }

        public PartPriorities PartPriorities
        {
            get { return m_priorities; }
        }

        public SpecSettings SpecSettings
        {
            get { return m_settings; }
        }

        public void Close()
        {
            Database.Close();
        }

        public bool PartTypeExists(string partType)
        {
            return Database.Tables.ContainsKey(partType);
        }

        /// <summary>
        /// Returns the parts of a type at one size.
        /// </summary>
        public PartQueryResults SelectParts(string partType, NominalDiameter nd)
        {
            return SelectPartByFamilyGuidNominalDiameter(partType, null, nd);
        }

        /// <summary>
        /// Returns the parts of a type at one size within one family, or in all families where
        /// familyId is null.
        /// </summary>
        public PartQueryResults SelectPartByFamilyGuidNominalDiameter(string partType, string familyId,
            NominalDiameter nd)
        {
            string where = "NominalDiameter=:NDV and NominalUnit=:NDU";
            if (familyId != null)
                where += " and PartFamilyId=:FID";
            using (PnPSelectFilter filter = Database.Tables[partType].PrepareFilter(where))
            {
                filter.Parameters["NDV"].Value = nd.Value;
                filter.Parameters["NDU"].Value = nd.Units;
                if (familyId != null)
                    filter.Parameters["FID"].Value = familyId;
                return SelectParts(filter, null);
            }
        }

        /// <summary>
        /// Returns the parts that a filter on one of this specification's part tables finds.
        /// </summary>
        /// <param name="filter">Filter prepared on a part-type table.</param>
        /// <param name="unused">Not used.</param>
        public PartQueryResults SelectParts(PnPSelectFilter filter, object unused)
        {
            List<Part> parts = new List<Part>();
            foreach (PnPRow row in filter.SelectRows())
                parts.Add(new SpecPart(this, row));
            return new PartQueryResults(parts);
        }

        public bool IsReducingPart(string partType)
        {
            return IsReducing(partType, null);
        }

        public bool IsReducingPartFamily(string partType, string familyId)
        {
            return IsReducing(partType, familyId);
        }

        /// <summary>
        /// Whether some part of the type (and family) has ports of different sizes.
        /// </summary>
        private bool IsReducing(string partType, string familyId)
        {
            if (!PartTypeExists(partType))
                return false;
            string where = "PnPID in (SELECT PartId FROM Port GROUP BY PartId " +
                "HAVING count(DISTINCT NominalDiameter || NominalUnit) > 1)";
            if (familyId != null)
                where += " and PartFamilyId=:FID";
            using (PnPSelectFilter filter = Database.Tables[partType].PrepareFilter(where))
            {
                if (familyId != null)
                    filter.Parameters["FID"].Value = familyId;
                return filter.SelectRows().Count > 0;
            }
        }

        /// <summary>
        /// Returns each size found on the specification's ports once.
        /// </summary>
        public NominalDiameter[] GetNominalSizes()
        {
            List<NominalDiameter> sizes = new List<NominalDiameter>();
            using (PnPSelectFilter filter = Database.Tables["Port"].PrepareFilter("1=1"))
            {
                foreach (PnPRow row in filter.SelectRows())
                {
                    NominalDiameter nd = new Port(row).NominalDiameter;
                    if (!sizes.Contains(nd))
                        sizes.Add(nd);
                }
            }
            return sizes.ToArray();
        }

        internal void SaveBranchTable()
        {
            SavePackagePart(BranchTablePart, m_btable);
        }

        internal void LoadBranchTable()
        {
            Stream stream = ReadPackagePart(BranchTablePart);
            if (stream == null)
                m_btable.CopyFrom(new SpecBranchTable());
            else
                m_btable.FromStream(stream);
        }

        internal void SaveSpecNotes()
        {
            SavePackagePart(SpecNotesPart, m_notes);
        }

        internal void LoadSpecNotes()
        {
            Stream stream = ReadPackagePart(SpecNotesPart);
            if (stream == null)
                m_notes.CopyFrom(new SpecNotes());
            else
                m_notes.FromStream(stream);
        }

        private void SavePackagePart(string name, SpecificationPackagePart part)
        {
            MemoryStream stream = new MemoryStream();
            part.ToStream(stream);
            Database.Execute("INSERT OR REPLACE INTO PackagePart(Name, Content) VALUES(:P0, :P1)",
                name, stream.ToArray());
        }

        /// <summary>
        /// Returns the stored content of a package part, or null where none is stored.
        /// </summary>
        private Stream ReadPackagePart(string name)
        {
            using (PnPSelectFilter filter = Database.Tables["PackagePart"].PrepareFilter("Name=:N"))
            {
                filter.Parameters["N"].Value = name;
                List<PnPRow> rows = filter.SelectRows();
                if (rows.Count == 0)
                    return null;
                return new MemoryStream((byte[])rows[0]["Content"]);
            }
        }

        /// <summary>
        /// Records a change to the notes, branch table, part priorities or alias names for Undo.
        /// </summary>
        internal void FireNotesOperationOccurred(short operation, object obj)
        {
            LogOperation(new SpecOperationSerializer(operation, obj));
        }
    }
}
