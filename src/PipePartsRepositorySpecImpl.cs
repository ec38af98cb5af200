using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.IO;
using System.Data;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.IO.Packaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.Common;

namespace Autodesk.ProcessPower.PartsRepository.Specification
{
    #region SpecBranchTable Class

    /// <summary>
    /// Defines a table / matrix of branches providing common style of branchin
    /// for the specification.
    /// </summary>
    [Serializable]
    [XmlType("SpecificationBranchTable", IncludeInSchema = false)]
    public class SpecBranchTable : SpecificationPackagePart
    {
        private PipePartSpecification m_spec;
        private BranchSymbols m_bsymbols;
        private BranchTable m_btable;
        new private static XmlSerializer s_serializer;

        /// <summary>
        /// Constructs a new instance of this class that is initially empty.
        /// </summary>
        public SpecBranchTable()
        {
            m_spec = null;
            m_bsymbols = new BranchSymbols(this);
            m_btable = new BranchTable(this);
        }

        /// <summary>
        /// Constructs a new instance of this class that is initially empty but
        /// associated with specification <paramref name="spec"/>.
        /// </summary>
        /// <param name="spec">Specification associated with this table.</param>
        public SpecBranchTable(PipePartSpecification spec)
        {
            m_spec = spec;
            m_bsymbols = new BranchSymbols(this);
            m_btable = new BranchTable(this);
        }

        /// <summary>
        /// Returns the branch symbols part of this branch table.
        /// </summary>
        public BranchSymbols BranchSymbols
        {
            get { return m_bsymbols; }
        }


        /// <summary>
        /// Returns the branch matrix part of the specification.
        /// </summary>
        public BranchTable Branches
        {
            get { return m_btable; }
        }

        [XmlIgnore]
        /// <summary>
        /// Returns the specification associated with this branch table.
        /// </summary>
        public PipePartSpecification Specification
        {
            get { return m_spec; }
        }

        /// <summary>
        /// Valid means at least one symbol in the cell resolves fully to parts, not merely that the
        /// cell exists.
        /// </summary>
        public bool IsValidBranch(NominalDiameter header, NominalDiameter branch)
        {
            BranchTableQueryResults results =
                SelectBranches(header, branch, null);
            if ((results != null) && (results.Branches.Length != 0))
                return true;
            return false;
        }

        /// <summary>
        /// Collects, for each symbol listed in the table cell, the parts that realise it. A branch
        /// larger than the header, or a missing cell, gives an empty result rather than null.
        /// </summary>
        public BranchTableQueryResults SelectBranches(NominalDiameter header, NominalDiameter branch,
            PipePartSpecification alternativeSpec)
        {
            BranchTableQueryResults results =
                new BranchTableQueryResults(header, branch);

            //Is this a valid branch configuration?
            if (header.CompareTo(branch) < 0)
                return results;

            //Get the list of valid branching for this combination
            if (!this.Branches.Contains(header, branch))
                return results;

            BranchTableItem bti = this.Branches[header, branch];

            // Symbol ids with no symbol entry are skipped. A symbol whose lookup throws is also
            // left out, and the other symbols are still tried.
            foreach (string bsymid in bti.Branches)
            {
                if (this.BranchSymbols.Contains(bsymid))
                {
                    try
                    {
                        BranchSymbol bsym = this.BranchSymbols[bsymid];
                        ArrayList parts =
                            SelectBranchSymbolParts(bsym, header, branch, alternativeSpec);
                        if (parts != null)
                        {
                            BranchParts bp = new BranchParts(bsymid, parts);
                            results.Add(bp);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Returns the fittings that take a header size down to the branch size, in part-reference
        /// order, or null if any reference fails to resolve or the chain never reaches the branch
        /// size. Each part found sets the size the next reference must start from.
        /// </summary>
        private ArrayList SelectBranchSymbolParts(BranchSymbol bs, NominalDiameter header, NominalDiameter branch,
            PipePartSpecification alternativeSpec)
        {
            ArrayList partMatches = null;

            //Build a map of references to reducing parts / families
            HashSet<int> reducers = new HashSet<int>();
            for (int i = 0; i < bs.BranchPartReferences.Count; i++)
            {
                BranchPartReference bpref =
                    bs.BranchPartReferences[i] as BranchPartReference;
                if (bpref == null)
                    return null;
                if (this.IsReducingPartReference(bpref))
                    reducers.Add(i);
            }

            //Initial branch ND is based on whether there are reducing
            //fittings for this symbol or not. If you have one reducing
            //part, then the starting ND should be the header ND. Otherwise
            //the starting ND should be branch ND.
            NominalDiameter nd = header;
            // With no reducing references, every part is looked up at the branch size itself, so
            // the chain can only succeed if each part reports the branch size.
            if (reducers.Count == 0)
                nd = branch;

            //Now go through each part reference and either search for
            //a matching reducing or non-reducing part
            for (int i = 0; i < bs.BranchPartReferences.Count; i++)
            {
                BranchPartReference bpref =
                    bs.BranchPartReferences[i] as BranchPartReference;
                if (bpref == null)
                    return null;

                AbstractPart foundPart = null;
                NominalDiameter foundSize;

                // Reducing references are asked to go from the current size to the branch size.
                // Non-reducing ones are asked for a part whose size stays at the current size.
                if (reducers.Contains(i))
                    foundPart = this.SelectPartByPartReference(
                        bpref.PartReference, nd, branch, alternativeSpec, out foundSize);
                else
                    foundPart = this.SelectPartByPartReference(
                        bpref.PartReference, nd, nd, alternativeSpec, out foundSize);

                if (foundPart != null)
                {
                    if (partMatches == null)
                        partMatches = new ArrayList();
                    partMatches.Add(foundPart);
                    nd = foundSize;
                    // Stops as soon as the branch size is reached, so the remaining references in
                    // the symbol are not used. For example, a reducing tee that already ends at
                    // the branch size makes a following reducer unnecessary.
                    if (nd.CompareTo(branch) == 0)
                        return partMatches;
                }
                else
                {
                    // One unresolved reference discards the parts matched so far. A symbol is
                    // either fully satisfied or not offered at all.
                    partMatches = null;
                    break;
                }
            }
            // Reaching the end of the references without landing on the branch size also counts as
            // no match.
            if (nd.CompareTo(branch) != 0)
                partMatches = null;
            return partMatches;
        }

        private bool IsReducingPartReference(BranchPartReference pref)
        {
            if (String.IsNullOrEmpty(pref.PartReference.PartFamilyId))
                return m_spec.IsReducingPart(pref.PartReference.PartType);
            else
                return m_spec.IsReducingPartFamily(
                    pref.PartReference.PartType, pref.PartReference.PartFamilyId);
        }

        /// <summary>
        /// Picks one part for a reference at the given size. It prefers an exact match on the last
        /// port, or on the only port of a single-port part. Otherwise it takes the part whose last
        /// port overshoots the branch by the smallest amount. foundSize reports the size the chosen
        /// part ends at.
        /// </summary>
        private AbstractPart SelectPartByPartReference(
            SpecPartReference bpref,
            NominalDiameter header,
            NominalDiameter branch,
            PipePartSpecification alternativeSpec,
            out NominalDiameter foundSize)
        {
            // Defaults to the starting size, so a caller that gets a part back with no closer size
            // found carries on from the header.
            foundSize = header;

            PartQueryResults results = null;

            // A part type the specification lacks is still returned as a placeholder reference.
            // The caller then sees a non-null part and keeps the symbol in the results.
            if (!m_spec.PartTypeExists(bpref.PartType))
            {
                //Used to support invalid branch symbols
                return new PartTypeReference(bpref.PartType);
            }

            //We are going to go through all the part type uses and try and find
            //find a price match for each part type. To do this we need a list
            //of dictionaries of parts where each dictionary is populated
            //by the parts of a specific part use.
            Part foundPart = null;
            // There is one slot per search pass. Pass 0 searches the preferred or named family.
            // Pass 1 searches other families at the same size. Pass 2 searches the alternative
            // specification.
            Part[] partsPerUse = new Part[3];
            NominalDiameter[] ndsPerUse = new NominalDiameter[3];
            double[] overshootsPerUse = new double[3];

            bool gotPreferredFamily = false;
            SpecPartReference firstFamUse = null;

            // The loop ends early once any pass yields an exact match, because foundPart is then
            // non-null.
            for (int puse = 0; (puse < 3) && (foundPart == null); puse++)
            {
                try
                {
                    //Depending on the use type we need to sink down possibile use orders
                    //until we find the right use order for the current use type.
                    if (puse == 0)
                    {
                        //First use.. this part will always work and it determines the
                        //family we should use for the remaining part use searches.
                        if (String.IsNullOrEmpty(bpref.PartFamilyId))
                        {
                            //If the part family is not specified in the reference..
                            //we load the preferred use list to see what we should
                            //prefer during the first part use (1st search)
                            if (m_spec.PartPriorities.PartUsePriorites.Contains(
                                bpref.PartType, header))
                            {
                                PartTypeUsePriority ptup =
                                    m_spec.PartPriorities.PartUsePriorites[
                                        bpref.PartType, header];
                                if (ptup.PartFamilyUseOrder.Count > 0)
                                {
                                    gotPreferredFamily = true;
                                    // Only the first entry of the use order is used for the first
                                    // pass. Its family is excluded in the second pass.
                                    firstFamUse = (SpecPartReference)ptup.PartFamilyUseOrder[0];
                                }
                            }
                            if (gotPreferredFamily)
                            {
                                results = m_spec.SelectPartByFamilyGuidNominalDiameter(
                                    bpref.PartType, firstFamUse.PartFamilyId, header);
                            }
                            else
                                results = m_spec.SelectParts(
                                    bpref.PartType, header);
                        }
                        else
                        {
                            //If the part is specified, nothing else to do.. just
                            //get the part, there can only be one.
                            results = m_spec.SelectPartByFamilyGuidNominalDiameter(
                                bpref.PartType, bpref.PartFamilyId, header);
                        }
                    }
                    else
                    {
                        //2nd use.. if we had enough use orders, we look up the
                        //first part use family we can find to preload the
                        //results with. If there are not enough uses defined we
                        //go directly to the next search

                        if (gotPreferredFamily && puse == 1)
                        {
                            //In the second use we search for any matching ND
                            //But we do not search in the matching family again
                            string fqv2 = String.Format(
                                "{0} <> {1} and ({2}=:NDV and {3}=:NDU or " +
                                "{4}=:ANDV and {5}=:ANDU)",
                                "PartFamilyId",
                                PnPDatabase.ToSQLLiteral(new Guid(firstFamUse.PartFamilyId)),
                                "NominalDiameter",
                                "NominalUnit",
                                "NominalDiameter",
                                "NominalUnit");
                            PnPTable partTable = m_spec.Database.Tables[bpref.PartType];
                            using (PnPSelectFilter qp = partTable.PrepareFilter(fqv2))
                            {
                                qp.Parameters["NDV"].ParamType = typeof(Double);
                                qp.Parameters["NDU"].ParamType = typeof(string);
                                qp.Parameters["NDU"].Length = 255;
                                qp.Parameters["ANDV"].ParamType = typeof(Double);
                                qp.Parameters["ANDU"].ParamType = typeof(string);
                                qp.Parameters["ANDU"].Length = 255;

                                // The size is matched either in its own units or in its
                                // alternative units. If no alternative exists, the header is used
                                // for both, so the second condition repeats the first.
                                NominalDiameter andiam = header.GetAlternativeND(null);

                                qp.Parameters["NDV"].Value = header.Value;
                                qp.Parameters["NDU"].Value = header.Units;

                                if (andiam.IsNull)
                                    andiam = header;

                                qp.Parameters["ANDV"].Value = andiam.Value;
                                qp.Parameters["ANDU"].Value = andiam.Units;

                                results = m_spec.SelectParts(qp, null);
                            }
                        }
                        else if (alternativeSpec != null)
                        {
                            results = alternativeSpec.SelectParts(
                                bpref.PartType, header);
                            // The alternative specification result goes into slot 1. Bumping puse
                            // here makes the loop end after this pass, so slot 2 is never filled.
                            if (puse == 1)
                                puse++; //To skip part use (2.) in this case
                        }
                        else
                            break; //Skip third part use
                    }

                    //Search part for a part that matches the diameter... The first
                    //one that does not match exactly goes as our starting point
                    while ((foundPart = results.NextPart()) != null)
                    {
                        // A single-port part can only be an exact match. It is never kept as an
                        // oversized candidate.
                        if (foundPart.Ports.Count == 1)
                        {
                            //Endcaps, flange blanks, etc...
                            NominalDiameter ecdiam = foundPart.Ports[0].NominalDiameter;
                            if (ecdiam.CompareTo(branch) == 0)
                            {
                                foundSize = branch;
                                break;
                            }
                            else
                                continue;
                        }

                        NominalDiameter paSize =
                            foundPart.Ports[foundPart.Ports.Count - 1].NominalDiameter;
                        // The last port is taken as the outlet side of the part when comparing it
                        // against the branch size.
                        if (paSize.CompareTo(branch) == 0)
                        {
                            foundSize = branch;
                            break;
                        }
                        else
                        {
                            //Given a reducer we are looking for a matching branch which will end
                            //up with a price quote larger that the branch (and there for an outlet
                            //somewheres in the middle) or the exact same size.

                            if (paSize.CompareTo(branch) > 0)
                            {
                                double diff = 0.0;
                                // If units match, the overshoot is a plain difference, for example
                                // 6 - 4 gives 2. If units differ, the part size is first converted
                                // through its alternative ND. If there is no alternative, diff
                                // stays at 0 and the part is ignored.
                                if (branch.EUnits == paSize.EUnits)
                                {
                                    //Inches vs Inches or MM vs MM
                                    diff = paSize.Value - branch.Value;
                                }
                                else
                                {
                                    NominalDiameter alternateBranch = paSize.GetAlternativeND(null);
                                    if (!alternateBranch.IsNull)
                                    {
                                        //Inches vs MM or MM vs Inches
                                        diff = alternateBranch.Value - branch.Value;
                                    }
                                }

                                // Only parts larger than the branch are kept as fallbacks. Smaller
                                // ones would leave the chain below the branch size.
                                if (diff > 0.0)
                                {
                                    // An empty slot takes the first candidate. After that, a
                                    // strictly smaller overshoot replaces it, so ties keep the
                                    // earlier part.
                                    if (partsPerUse[puse] == null ||
                                        (diff < overshootsPerUse[puse]))
                                    {
                                        //Found the first option or one that is closer
                                        //to the branch size.
                                        partsPerUse[puse] = foundPart;
                                        ndsPerUse[puse] = paSize;
                                        overshootsPerUse[puse] = diff;
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // Runs for every pass, including the one left by break, so every query result
                    // is disposed. On the second pass, results may still be the object already
                    // disposed by the first pass.
                    if (results != null)
                        results.Dispose();
                }
            }

            //If we got through the loop without results it means that
            //we do not have an exact fit for the part on any of the
            //ND-s. We then use the candidate that is closest to the
            //branch size.
            if (foundPart == null)
            {
                double diff = 0.0;
                // Compares candidates across passes, and a strictly smaller overshoot wins. For
                // example, overshoots of 2 in pass 0 and 1 in pass 2 pick the pass 2 part. Equal
                // overshoots keep the earlier pass.
                for (int i = 0; i < partsPerUse.Length; i++)
                {
                    if (partsPerUse[i] != null)
                    {
                        if ((foundPart == null) || (overshootsPerUse[i] < diff))
                        {
                            foundPart = partsPerUse[i];
                            diff = overshootsPerUse[i];
                            // The caller then continues from the chosen part's larger outlet size
                            // rather than the branch size.
                            foundSize = ndsPerUse[i];
                        }
                    }
                }
            }

            return foundPart;
        }

        /// <summary>
        /// Removes unused sizes from the table.
        /// </summary>
        public void Purge()
        {
            // The sizes go into a dictionary only to get key lookup. A duplicate size from
            // GetNominalSizes would make Add throw.
            NominalDiameter[] sizes = m_spec.GetNominalSizes();
            Dictionary<NominalDiameter, Int32> smap =
                new Dictionary<NominalDiameter, int>();
            foreach (NominalDiameter nd in sizes)
                smap.Add(nd, 0);

            // Works from a copy because rows are removed from Branches while iterating.
            BranchTableItem[] btis = new BranchTableItem[this.Branches.Count];
            this.Branches.CopyTo(btis, 0);
            foreach (BranchTableItem bti in btis)
            {
                // A row is dropped if either its header or its branch size is no longer used by
                // the specification.
                if (!smap.ContainsKey(bti.Header) || !smap.ContainsKey(bti.Branch))
                    this.Branches.Remove(bti.Header, bti.Branch);
            }
        }

        /// <summary>
        /// Saves the contents of this branch table to network storage. This
        /// replaces the current branch matrix and branch symbol collection on
        /// the network storage.
        /// </summary>
        public void AcceptChanges()
        {
            m_spec.SaveBranchTable();
        }

        /// <summary>
        /// Reloads the specification branch table from network storage. This
        /// purges the current branch matrix and branch symbol collection that
        /// may have been modified since the specification was last persisted.
        /// </summary>
        public void RejectChanges()
        {
            m_spec.LoadBranchTable();
        }

        /// <summary>
        /// Copies the state from one branch table to another.
        /// </summary>
        /// <param name="other">2BCloned</param>
        internal void CopyFrom(SpecBranchTable other)
        {
            // Both collections are emptied first, so the result mirrors other exactly. Symbols and
            // rows are cloned so the two tables share no items.
            this.m_bsymbols.Clear();
            this.m_btable.Clear();

            foreach (BranchSymbol item in other.BranchSymbols)
                this.BranchSymbols.Add((BranchSymbol)item.Clone());

            foreach (BranchTableItem item in other.Branches)
                this.Branches.Add((BranchTableItem)item.Clone());
        }

        #region IPnPPersistXmlStream Members

        public void ToXmlFile(string filename)
        {
            StreamWriter sw = new StreamWriter(filename);
            ToXmlStreamWriter(sw);
            sw.Close();
        }

        /// <summary>
        /// The writer is neither flushed nor closed here. Buffered text may stay unwritten and the
        /// caller's stream stays open.
        /// </summary>
        public void ToXmlStream(Stream stream)
        {
            StreamWriter sw = new StreamWriter(stream);
            ToXmlStreamWriter(sw);
        }

        public void ToXmlStreamWriter(StreamWriter writer)
        {
            //Same type for all instances, but it may change
            //for derived classes. So we allow object instance
            //to be lazy to the static variable in the first
            //serializing instance.
            if (s_serializer == null)
                s_serializer = new XmlSerializer(typeof(SpecBranchTable));

            s_serializer.Serialize(writer, this);
        }

        public static SpecBranchTable FromXmlFile(string filename)
        {
            StreamReader sr = new StreamReader(filename);
            SpecBranchTable instance = null;
            try
            {
                instance = FromXmlStreamReader(sr);
            }
            finally
            {
                sr.Close();
            }
            return instance;
        }

        public static SpecBranchTable FromXmlStream(Stream stream)
        {
            // Closing the reader also closes the caller's stream.
            StreamReader sr = new StreamReader(stream);
            SpecBranchTable instance = null;
            try
            {
                instance = FromXmlStreamReader(sr);
            }
            finally
            {
                sr.Close();
            }
            return instance;
        }

        public static SpecBranchTable FromXmlStreamReader(StreamReader reader)
        {
            if (s_serializer == null)
                s_serializer = new XmlSerializer(typeof(SpecBranchTable));

            return (SpecBranchTable)s_serializer.Deserialize(reader);
        }

        #endregion

        #region SpecificationPackagePart Members

        public void ToStream(Stream stream)
        {
            ToXmlStream(stream);
        }

        public void FromStream(Stream stream)
        {
            // The table is read into a temporary instance and copied in, so this object keeps its
            // identity and its specification link.
            this.CopyFrom(FromXmlStream(stream));
        }

        #endregion
    }

    #endregion

    #region SpecNotes Class

    /// <summary>
    /// Contains a note as part of the specification user notes.
    /// </summary>
    [Serializable]
    [XmlType("GroupNote", IncludeInSchema = false)]
    public class GroupNote : PnPCollectionItem
    {
        private string m_note;

        public GroupNote()
            : base()
        {
        }

        public GroupNote(string name, string note)
            : base()
        {
            this.Name = name;
            m_note = note;
        }

        [XmlIgnore]
        public PipePartSpecification Specification
        {
            get
            {
                SpecNotes specNotes = this.Owner as SpecNotes;
                if (specNotes == null)
                    return null;
                else
                    return specNotes.Specification;
            }
        }

        public string Note
        {
            get { return m_note; }
            set
            {
                // The notification is raised before the value changes. A listener therefore sees
                // the old note, which is what the undo record needs to store.
                if (this.Specification != null)
                    this.Specification.FireNotesOperationOccurred(
                        (short)PipePartSpecification.NotesOperation.NotesOperationNoteModified, this);
                m_note = value;
            }
        }
    }

    [Serializable]
    [XmlType("SpecificaitonNotes", IncludeInSchema = false)]
    public class SpecNotes : PnPGenericNamedCollection<GroupNote>, SpecificationPackagePart
    {
        private PipePartSpecification m_spec;
        new private static XmlSerializer s_serializer;

        public SpecNotes()
        {
            m_spec = null;
        }

        public SpecNotes(PipePartSpecification spec)
        {
            m_spec = spec;
        }

        [XmlIgnore]
        public PipePartSpecification Specification
        {
            get { return m_spec; }
        }

        public override void Add(GroupNote item)
        {
            // The item is added before the event fires, so listeners find it in the collection.
            base.Add(item);
            if (m_spec != null)
                m_spec.FireNotesOperationOccurred(
                    (short)PipePartSpecification.NotesOperation.NotesOperationNoteCreated,
                    item);
        }

        public override bool Remove(GroupNote item)
        {
            bool removed = base.Remove(item);
            if (removed)
            {
                if (m_spec != null)
                    m_spec.FireNotesOperationOccurred(
                        (short)PipePartSpecification.NotesOperation.NotesOperationNoteRemoved,
                        item);
            }
            return removed;
        }

        /// <summary>
        /// The note is captured before removal so the event can carry it. The event fires even if
        /// base removal reports false.
        /// </summary>
        public override bool Remove(string name)
        {
            if (!this.Contains(name))
                return false;
            GroupNote note = this[name];
            bool removed = base.Remove(name);
            if (m_spec != null)
                m_spec.FireNotesOperationOccurred(
                    (short)PipePartSpecification.NotesOperation.NotesOperationNoteRemoved,
                    note);
            return removed;
        }

        /// <summary>
        /// Saves the contents of this specification notes to network storage.
        /// This replaces the current list of user notes on the network storage.
        /// </summary>
        public void AcceptChanges()
        {
            m_spec.SaveSpecNotes();
        }

        /// <summary>
        /// Reloads the specification notes from network storage. This purges
        /// the current user notes list which may have been modified since
        /// the specification was last persisted.
        /// </summary>
        public void RejectChanges()
        {
            m_spec.LoadSpecNotes();
        }

        /// <summary>
        /// Copies the state from one specification note object to another.
        /// </summary>
        /// <param name="other">2BCloned</param>
        internal void CopyFrom(SpecNotes other)
        {
            // Going through Add means every copied note raises a created event when a
            // specification is attached.
            this.Clear();
            foreach (GroupNote item in other)
            {
                Add(new GroupNote(item.Name, item.Note));
            }
        }

        #region IPnPPersistXmlStream Members

        public void ToXmlFile(string filename)
        {
            StreamWriter sw = new StreamWriter(filename);
            ToXmlStreamWriter(sw);
            sw.Close();
        }

        public void ToXmlStream(Stream stream)
        {
            StreamWriter sw = new StreamWriter(stream);
            ToXmlStreamWriter(sw);
        }

        public void ToXmlStreamWriter(StreamWriter writer)
        {
            //Same type for all instances, but it may change
            //for derived classes. So we allow object instance
            //to be lazy to the static variable in the first
            //serializing instance.
            if (s_serializer == null)
                s_serializer = new XmlSerializer(typeof(SpecNotes));

            s_serializer.Serialize(writer, this);
        }

        public static SpecNotes FromXmlFile(string filename)
        {
            StreamReader sr = new StreamReader(filename);
            SpecNotes instance = null;
            try
            {
                instance = FromXmlStreamReader(sr);
            }
            finally
            {
                sr.Close();
            }
            return instance;
        }

        public static SpecNotes FromXmlStream(Stream stream)
        {
            StreamReader sr = new StreamReader(stream);
            SpecNotes instance = null;
            try
            {
                instance = FromXmlStreamReader(sr);
            }
            finally
            {
                sr.Close();
            }
            return instance;
        }

        public static SpecNotes FromXmlStreamReader(StreamReader reader)
        {
            if (s_serializer == null)
                s_serializer = new XmlSerializer(typeof(SpecNotes));

            return (SpecNotes)s_serializer.Deserialize(reader);
        }

        #endregion

        #region SpecificaitonPackagePart Members

        public void ToStream(Stream stream)
        {
            ToXmlStream(stream);
        }

        public void FromStream(Stream stream)
        {
            // Like the branch table, this loads into a temporary object and copies, so the notes
            // keep their owner.
            CopyFrom(FromXmlStream(stream));
        }

        #endregion

    }

    #endregion

    #region SpecOperationSerializer Class

    [Serializable]
    internal class SpecOperationSerializer :
        RepositoryOperationSerializer
    {
        internal SpecOperationSerializer(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            m_info = info;
        }

        internal SpecOperationSerializer(short opcode, object obj)
            : base(opcode, obj)
        {
        }

        /// <summary>
        /// Only the fields each operation needs for reverting are written. A failure while
        /// gathering them is passed to the caller, so no operation is logged without its keys.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            if ((this.OperationCode == (short)PipePartSpecification.NotesOperation.NotesOperationNoteCreated) ||
                (this.OperationCode == (short)PipePartSpecification.NotesOperation.NotesOperationNoteRemoved) ||
                (this.OperationCode == (short)PipePartSpecification.NotesOperation.NotesOperationNoteModified))
            {
                GetNoteData(info, context);
                return;
            }
            else if ((this.OperationCode == (short)PipePartSpecification.BranchOperation.BranchOperationBranchCreated) ||
                    (this.OperationCode == (short)PipePartSpecification.BranchOperation.BranchOperationBranchRemoved))
            {
                GetBranchData(info, context);
                return;
            }
            else if ((this.OperationCode == (short)PipePartSpecification.PartPrioritesOperation.PartPrioritesOperationPartPriorityCreated) ||
                    (this.OperationCode == (short)PipePartSpecification.PartPrioritesOperation.PartPrioritesOperationPartPriorityModified) ||
                    (this.OperationCode == (short)PipePartSpecification.PartPrioritesOperation.PartPrioritesOperationPartPriorityRemoved))
            {
                GetPartPrioritesData(info, context);
                return;
            }
            else if ((this.OperationCode == (short)PipePartSpecification.AliasNameOperation.AliasNameOperationAliasNameCreated) ||
                    (this.OperationCode == (short)PipePartSpecification.AliasNameOperation.AliasNameOperationAliasNameModified) ||
                    (this.OperationCode == (short)PipePartSpecification.AliasNameOperation.AliasNameOperationAliasNameRemoved))
            {
                GetAliasNameData(info, context);
                return;
            }
        }

        /// <summary>
        /// Reverses the logged operation on the given repository, using the same keys written by
        /// GetObjectData. An error while reverting is passed to the caller.
        /// </summary>
        public override void DBRevertOperations(SerializationInfo info, PartsRepository pr)
        {
            if ((this.m_opcode == (short)PipePartSpecification.NotesOperation.NotesOperationNoteCreated) ||
                (this.m_opcode == (short)PipePartSpecification.NotesOperation.NotesOperationNoteModified) ||
                (this.m_opcode == (short)PipePartSpecification.NotesOperation.NotesOperationNoteRemoved))
            {
                ToNoteData(info, pr);
                return;
            }
            else if ((this.m_opcode == (short)PipePartSpecification.BranchOperation.BranchOperationBranchCreated) ||
                    (this.m_opcode == (short)PipePartSpecification.BranchOperation.BranchOperationBranchRemoved))
            {
                ToBranchData(info, pr);
                return;
            }
            else if ((this.m_opcode == (short)PipePartSpecification.PartPrioritesOperation.PartPrioritesOperationPartPriorityCreated) ||
                    (this.m_opcode == (short)PipePartSpecification.PartPrioritesOperation.PartPrioritesOperationPartPriorityModified) ||
                    (this.m_opcode == (short)PipePartSpecification.PartPrioritesOperation.PartPrioritesOperationPartPriorityRemoved))
            {
                ToPartPrioritesData(info, pr);
                return;
            }
            else if ((this.m_opcode == (short)PipePartSpecification.AliasNameOperation.AliasNameOperationAliasNameCreated) ||
                    (this.m_opcode == (short)PipePartSpecification.AliasNameOperation.AliasNameOperationAliasNameModified) ||
                    (this.m_opcode == (short)PipePartSpecification.AliasNameOperation.AliasNameOperationAliasNameRemoved))
            {
                ToAliasNameData(info, pr);
                return;
            }
        }

        #region Serialization Methods

        private void GetNoteData(SerializationInfo info, StreamingContext context)
        {
            GroupNote gn = this.ObjectData as GroupNote;
            info.AddValue("$$N", gn.Name);
            // Created notes store only the name, because reverting a creation only needs to remove
            // it. Removed and modified notes also store the text to restore.
            if ((this.OperationCode == (short)PipePartSpecification.NotesOperation.NotesOperationNoteRemoved) ||
                (this.OperationCode == (short)PipePartSpecification.NotesOperation.NotesOperationNoteModified))
                info.AddValue("$$V", gn.Note);

        }

        /// <summary>
        /// Undo is the inverse: a created note is removed, a removed one is added back, and a
        /// modified one gets its stored text back. A missing note on modify is ignored.
        /// </summary>
        private void ToNoteData(SerializationInfo info, PartsRepository pr)
        {
            PipePartSpecification ppspec = pr as PipePartSpecification;
            if (this.OperationCode == (short)PipePartSpecification.NotesOperation.NotesOperationNoteCreated)
            {
                string name = info.GetString("$$N");
                ppspec.Notes.Remove(name);
            }
            else if (this.OperationCode == (short)PipePartSpecification.NotesOperation.NotesOperationNoteRemoved)
            {
                string name = info.GetString("$$N");
                string value = info.GetString("$$V");
                GroupNote note = new GroupNote(name, value);
                ppspec.Notes.Add(note);
            }
            else if (this.OperationCode == (short)PipePartSpecification.NotesOperation.NotesOperationNoteModified)
            {
                string name = info.GetString("$$N");
                string value = info.GetString("$$V");
                try
                {
                    ppspec.Notes[name].Note = value;
                }
                catch { }
            }
        }

        private void GetBranchData(SerializationInfo info, StreamingContext context)
        {
            BranchTableItem bti = this.ObjectData as BranchTableItem;
            info.AddValue("$$B", bti.Branch, typeof(NominalDiameter));
            info.AddValue("$$H", bti.Header, typeof(NominalDiameter));
            if (this.OperationCode == (short)PipePartSpecification.BranchOperation.BranchOperationBranchRemoved)
            {
                // Symbol ids are stored as a count plus keys numbered from zero, because
                // SerializationInfo holds only flat name/value pairs.
                info.AddValue("$$C", bti.Branches.Count);
                for (int i = 0; i < bti.Branches.Count; i++)
                {
                    string branchId = bti.Branches[i];
                    info.AddValue(string.Format("$${0}", i), branchId);
                }

            }
        }

        private void ToBranchData(SerializationInfo info, PartsRepository pr)
        {
            PipePartSpecification ppspec = pr as PipePartSpecification;
            NominalDiameter branch = (NominalDiameter)info.GetValue("$$B", typeof(NominalDiameter));
            NominalDiameter header = (NominalDiameter)info.GetValue("$$H", typeof(NominalDiameter));
            if (this.OperationCode == (short)PipePartSpecification.BranchOperation.BranchOperationBranchCreated)
            {
                ppspec.BranchTable.Branches.Remove(header, branch);
            }
            else if (this.OperationCode == (short)PipePartSpecification.BranchOperation.BranchOperationBranchRemoved)
            {
                // Rebuilds the symbol list in its saved order, using the numbered keys written by
                // GetBranchData.
                int count = info.GetInt32("$$C");
                StringCollection sc = new StringCollection();
                for (int i = 0; i < count; i++)
                {
                    string id = info.GetString(string.Format("$${0}", i));
                    sc.Add(id);
                }
                BranchTableItem bti = new BranchTableItem(header, branch);
                bti.Branches = sc;
                //It's okay to use the repository because the part is guaranteed to be there at REVERT
                ppspec.BranchTable.Branches.Add(bti);
            }
        }

        private void GetPartPrioritesData(SerializationInfo info, StreamingContext context)
        {
            PartTypeUsePriority pfup = this.ObjectData as PartTypeUsePriority;
            info.AddValue("$$N", pfup.ND, typeof(NominalDiameter));
            // Stored as a NominalDiameter type while read back with GetString. The revert relies
            // on the formatter converting it.
            info.AddValue("$$T", pfup.PartType, typeof(NominalDiameter));
            if ((this.OperationCode == (short)PipePartSpecification.PartPrioritesOperation.PartPrioritesOperationPartPriorityRemoved) ||
                (this.OperationCode == (short)PipePartSpecification.PartPrioritesOperation.PartPrioritesOperationPartPriorityModified))
            {
                // Every family entry stores three numbered keys: id, name and type. They must be
                // read back with the same prefixes and order.
                info.AddValue("$$C", pfup.PartFamilyUseOrder.Count);
                int count = 0;
                foreach (SpecPartReference spv in pfup.PartFamilyUseOrder)
                {
                    info.AddValue(string.Format("$$I{0}", count), spv.PartFamilyId);
                    info.AddValue(string.Format("$$N{0}", count), spv.PartFamilyName);
                    info.AddValue(string.Format("$$T{0}", count), spv.PartType);
                    count++;
                }
            }
        }

        private void ToPartPrioritesData(SerializationInfo info, PartsRepository pr)
        {
            PipePartSpecification ppspec = pr as PipePartSpecification;
            NominalDiameter nd = (NominalDiameter)info.GetValue("$$N", typeof(NominalDiameter));
            string type = info.GetString("$$T");
            if (this.OperationCode == (short)PipePartSpecification.PartPrioritesOperation.PartPrioritesOperationPartPriorityCreated)
            {
                ppspec.PartPriorities.PartUsePriorites.Remove(type, nd);
            }
            else if ((this.OperationCode == (short)PipePartSpecification.PartPrioritesOperation.PartPrioritesOperationPartPriorityRemoved) ||
                     (this.OperationCode == (short)PipePartSpecification.PartPrioritesOperation.PartPrioritesOperationPartPriorityModified))
            {
                // Removed entries are re-created with their saved order. Modified entries only get
                // the order replaced, and a missing entry is ignored.
                int count = info.GetInt32("$$C");
                ArrayList sc = new ArrayList();
                for (int i = 0; i < count; i++)
                {
                    string id = info.GetString(string.Format("$$I{0}", i));
                    string name = info.GetString(string.Format("$$N{0}", i));
                    string parttype = info.GetString(string.Format("$$T{0}", i));
                    SpecPartReference spv = new SpecPartReference(parttype, name, id);
                    sc.Add(spv);
                }
                if (this.OperationCode == (short)PipePartSpecification.PartPrioritesOperation.PartPrioritesOperationPartPriorityRemoved)
                {
                    PartTypeUsePriority pui = new PartTypeUsePriority(type, nd);
                    pui.PartFamilyUseOrder = sc;
                    //It's okay to use the repository because the part is guaranteed to be there at REVERT
                    ppspec.PartPriorities.PartUsePriorites.Add(pui);
                }
                else
                {
                    try
                    {
                        ppspec.PartPriorities.PartUsePriorites[type, nd].PartFamilyUseOrder = sc;
                    }
                    catch
                    {
                    }
                }
            }
        }

        private void GetAliasNameData(SerializationInfo info, StreamingContext context)
        {
            AliasName an = this.ObjectData as AliasName;
            info.AddValue("$$N", an.Name);
            // As with notes, a created alias stores only its name. Removed and modified aliases
            // also keep the alias text.
            if ((this.OperationCode == (short)PipePartSpecification.AliasNameOperation.AliasNameOperationAliasNameRemoved) ||
                (this.OperationCode == (short)PipePartSpecification.AliasNameOperation.AliasNameOperationAliasNameModified))
                info.AddValue("$$A", an.Alias);
        }

        private void ToAliasNameData(SerializationInfo info, PartsRepository pr)
        {
            PipePartSpecification ppspec = pr as PipePartSpecification;
            if (this.OperationCode == (short)PipePartSpecification.AliasNameOperation.AliasNameOperationAliasNameCreated)
            {
                string name = info.GetString("$$N");
                ppspec.SpecSettings.AliasNames.Remove(name);
            }
            else if (this.OperationCode == (short)PipePartSpecification.AliasNameOperation.AliasNameOperationAliasNameRemoved)
            {
                string name = info.GetString("$$N");
                string alias = info.GetString("$$A");
                AliasName aliasName = new AliasName(name, alias);
                ppspec.SpecSettings.AliasNames.Add(aliasName);
            }
            else if (this.OperationCode == (short)PipePartSpecification.AliasNameOperation.AliasNameOperationAliasNameModified)
            {
                string name = info.GetString("$$N");
                string alias = info.GetString("$$A");
                try
                {
                    ppspec.SpecSettings.AliasNames[name].Alias = alias;
                }
                catch
                {
                }
            }
        }
        #endregion
    }
    #endregion

    public class SpecPart : Part
    {
        internal SpecPart(PartsRepository repository, PnPRow row)
            : base(repository, row)
        {
        }

        internal SpecPart(PartsRepository repository, int rowid)
            : base(repository, rowid)
        {
        }

        /// <summary>
        /// Returns an empty string if the column is null or reading it fails, so callers never get
        /// null.
        /// </summary>
        public string CatalogId
        {
            get
            {
                try
                {
                    if (!Row.IsNull(PipePartSpecification.PropCatalogId))
                    {
                        return (string)Row[PipePartSpecification.PropCatalogId];
                    }
                }
                catch (Exception)
                {
                }

                return string.Empty;
            }

            // Write failures are ignored, and the row keeps its previous value.
            internal set
            {
                try
                {
                    Row[PipePartSpecification.PropCatalogId] = value;
                }
                catch (Exception)
                {
                }
            }
        }
    }
    #region SpecPartReference Class

    /// <summary>
    /// Uniquely identified a part family in the specification.
    /// </summary>
    [Serializable]
    [XmlType("SpecPartReference", IncludeInSchema = false)]
    public class SpecPartReference
    {
        private string m_parttype;
        private string m_partname;
        private string m_partnameid;

        /// <summary>
        /// PartFamilyId is left null here, unlike the other two fields. Code using this reference
        /// treats a null or empty id as no family specified.
        /// </summary>
        public SpecPartReference()
        {
            m_parttype = String.Empty;
            m_partname = String.Empty;
        }

        public SpecPartReference(string parttype, string partname, string partnameguid)
        {
            m_parttype = parttype;
            m_partname = partname;
            m_partnameid = partnameguid;
        }

        [XmlAttribute]
        public string PartType
        {
            get { return m_parttype; }
            set { m_parttype = value; }
        }

        [XmlAttribute]
        public string PartFamilyName
        {
            get { return m_partname; }
            set { m_partname = value; }
        }

        [XmlAttribute]
        public string PartFamilyId
        {
            get { return m_partnameid; }
            set { m_partnameid = value; }
        }
    }

    #endregion

}
