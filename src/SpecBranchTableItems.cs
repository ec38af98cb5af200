/*
 * Holds the branch-table data of a piping specification. Branch symbols name an ordered list of
 * part references, and each BranchTableItem is one header-by-branch size cell that lists symbol
 * names by string. BranchTable keeps those cells unique by exact size pair and, when its owner has
 * a specification, reports each add and remove to it so the change is recorded for Undo.
 * BranchParts and BranchTableQueryResults only carry what a branch query found back to the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml.Serialization;

using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.Common;

namespace Autodesk.ProcessPower.PartsRepository.Specification
{
    /// <summary>
    /// The branch symbols of a branch table, by name.
    /// </summary>
    [Serializable]
    public class BranchSymbols : PnPGenericNamedCollection<BranchSymbol>
    {
        /// <param name="owner">The branch table the symbols belong to; symbol changes are not
        /// recorded for Undo, so it is not kept.</param>
        public BranchSymbols(SpecBranchTable owner)
        {
        }
    }

    /// <summary>
    /// A named way of making a branch: the part references that take the header size down to the
    /// branch size, in order.
    /// </summary>
    [Serializable]
    public class BranchSymbol : PnPCollectionItem, ICloneable
    {
        /// <summary>
        /// An untyped list; the XmlArrayItem attribute on the property below tells XmlSerializer
        /// that its entries are BranchPartReference.
        /// </summary>
        private ArrayList m_refs = new ArrayList();

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor; a symbol built this way has a
        /// null Name until one is set.
        /// </summary>
        public BranchSymbol()
        {
        }

        public BranchSymbol(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// The property has only a getter, so XmlSerializer fills the existing list by adding to it
        /// instead of replacing it.
        /// </summary>
        [XmlArrayItem(typeof(BranchPartReference))]
        public ArrayList BranchPartReferences
        {
            get { return m_refs; }
        }

        public object Clone()
        {
            BranchSymbol clone = new BranchSymbol(this.Name);
            // Shallow copy: the clone gets its own list, but both lists point to the same
            // BranchPartReference objects, so editing a reference shows in both symbols.
            clone.m_refs.AddRange(m_refs);
            return clone;
        }
    }

    [Serializable]
    public class BranchPartReference
    {
        private SpecPartReference m_ref;

        public BranchPartReference()
        {
        }

        public BranchPartReference(SpecPartReference partReference)
        {
            m_ref = partReference;
        }

        public SpecPartReference PartReference
        {
            get { return m_ref; }
            set { m_ref = value; }
        }
    }

    /// <summary>
    /// A cell of the branch matrix: the symbols that may make a branch of one size off a header of
    /// another.
    /// </summary>
    [Serializable]
    public class BranchTableItem : ICloneable
    {
        /// <summary>
        /// Until set, both sizes are the default struct, which is NominalDiameter.Null (units
        /// null).
        /// </summary>
        private NominalDiameter m_header;
        private NominalDiameter m_branch;
        private StringCollection m_branches = new StringCollection();

        public BranchTableItem()
        {
        }

        public BranchTableItem(NominalDiameter header, NominalDiameter branch)
        {
            m_header = header;
            m_branch = branch;
        }

        public NominalDiameter Header
        {
            get { return m_header; }
            set { m_header = value; }
        }

        public NominalDiameter Branch
        {
            get { return m_branch; }
            set { m_branch = value; }
        }

        /// <summary>
        /// The names of the branch symbols of this cell.
        /// </summary>
        public StringCollection Branches
        {
            get { return m_branches; }
            set { m_branches = value; }
        }

        public object Clone()
        {
            BranchTableItem clone = new BranchTableItem(m_header, m_branch);
            // Copies each name into the clone's own StringCollection, so adding or removing names
            // on one copy leaves the other alone; the two sizes are copied as struct values.
            foreach (string id in m_branches)
                clone.m_branches.Add(id);
            return clone;
        }
    }

    /// <summary>
    /// The branch matrix: one row per header and branch size.
    /// </summary>
    [Serializable]
    public class BranchTable : IEnumerable<BranchTableItem>
    {
        private SpecBranchTable m_owner;
        private List<BranchTableItem> m_items = new List<BranchTableItem>();

        public BranchTable(SpecBranchTable owner)
        {
            m_owner = owner;
        }

        public int Count
        {
            get { return m_items.Count; }
        }

        /// <summary>
        /// Throws when the size pair is absent; call Contains first to test.
        /// </summary>
        public BranchTableItem this[NominalDiameter header, NominalDiameter branch]
        {
            get
            {
                BranchTableItem item = Find(header, branch);
                if (item == null)
                    throw new KeyNotFoundException("No branch row for " + header + " x " + branch + ".");
                return item;
            }
        }

        public bool Contains(NominalDiameter header, NominalDiameter branch)
        {
            return Find(header, branch) != null;
        }

        private BranchTableItem Find(NominalDiameter header, NominalDiameter branch)
        {
            return m_items.Find(delegate (BranchTableItem item)
            {
                // Equals needs the same value and the same units string, so a 2 in header and a 50
                // mm header are different cells here, even though CompareTo treats them as the
                // same size.
                return item.Header.Equals(header) && item.Branch.Equals(branch);
            });
        }

        public void Add(BranchTableItem item)
        {
            // Only one row may exist for each exact header and branch pair; a second Add of the
            // same pair throws and leaves the table unchanged.
            if (Contains(item.Header, item.Branch))
                throw new ArgumentException("A branch row for " + item.Header + " x " + item.Branch + " is already in the table.");
            m_items.Add(item);
            // Fires after the list has changed, passing the item itself so that LogOperation can
            // capture its data straight away.
            Fire(PipePartSpecification.BranchOperation.BranchOperationBranchCreated, item);
        }

        public bool Remove(NominalDiameter header, NominalDiameter branch)
        {
            BranchTableItem item = Find(header, branch);
            if (item == null)
                return false;
            m_items.Remove(item);
            // A missing pair returns false above without firing, so only real removals are
            // recorded.
            Fire(PipePartSpecification.BranchOperation.BranchOperationBranchRemoved, item);
            return true;
        }

        private void Fire(PipePartSpecification.BranchOperation operation, BranchTableItem item)
        {
            // A SpecBranchTable built on its own, as LoadBranchTable does with new
            // SpecBranchTable(), has no specification, so changes made to such a table are not
            // logged.
            if (m_owner.Specification != null)
                m_owner.Specification.FireNotesOperationOccurred((short)operation, item);
        }

        public void Clear()
        {
            // Empties the table without firing, so nothing is recorded for Undo.
            m_items.Clear();
        }

        public void CopyTo(BranchTableItem[] array, int index)
        {
            m_items.CopyTo(array, index);
        }

        public IEnumerator<BranchTableItem> GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// The parts found for one branch symbol.
    /// </summary>
    public class BranchParts
    {
        private string m_symbolId;
        private ArrayList m_parts;

        public BranchParts(string symbolId, ArrayList parts)
        {
            m_symbolId = symbolId;
            m_parts = parts;
        }

        public string SymbolId
        {
            get { return m_symbolId; }
        }

        /// <summary>
        /// The parts, as AbstractPart, in the order the symbol lists them.
        /// </summary>
        public ArrayList Parts
        {
            get { return m_parts; }
        }
    }

    /// <summary>
    /// What SelectBranches found for one header and branch size.
    /// </summary>
    public class BranchTableQueryResults
    {
        private NominalDiameter m_header;
        private NominalDiameter m_branch;
        private List<BranchParts> m_branches = new List<BranchParts>();

        public BranchTableQueryResults(NominalDiameter header, NominalDiameter branch)
        {
            m_header = header;
            m_branch = branch;
        }

        public NominalDiameter Header
        {
            get { return m_header; }
        }

        public NominalDiameter Branch
        {
            get { return m_branch; }
        }

        public BranchParts[] Branches
        {
            // Returns a new array on each call; changing that array does not change the results,
            // so use Add to append.
            get { return m_branches.ToArray(); }
        }

        public void Add(BranchParts parts)
        {
            m_branches.Add(parts);
        }
    }
}
