/*
 * Keeps two kinds of per-specification data, part family use orders keyed by part type and nominal
 * diameter and alias names, and reports every creation, removal and modification to the owning
 * PipePartSpecification by calling FireNotesOperationOccurred with an operation code and the item.
 * PartPriorities and SpecSettings only build one collection bound to the spec and hand it out. The
 * collections notify after an item has been added or removed. Item setters notify only while the
 * item belongs to a collection, because the collection link is their only path to the spec.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.Common;

namespace Autodesk.ProcessPower.PartsRepository.Specification
{
    /// <summary>
    /// The part family priorities of a specification. They live with the open specification.
    /// </summary>
    public class PartPriorities
    {
        /// <summary>
        /// Built once in the constructor and never replaced, so every caller of PartUsePriorites
        /// shares this one collection.
        /// </summary>
        private PartTypeUsePriorities m_uses;

        public PartPriorities(PipePartSpecification spec)
        {
            m_uses = new PartTypeUsePriorities(spec);
        }

        public PartTypeUsePriorities PartUsePriorites
        {
            get { return m_uses; }
        }
    }

    /// <summary>
    /// The family use orders, one per part type and size.
    /// </summary>
    public class PartTypeUsePriorities
    {
        private PipePartSpecification m_spec;
        /// <summary>
        /// Searched linearly; Add keeps at most one entry per part type and size pair.
        /// </summary>
        private List<PartTypeUsePriority> m_items = new List<PartTypeUsePriority>();

        internal PartTypeUsePriorities(PipePartSpecification spec)
        {
            m_spec = spec;
        }

        internal PipePartSpecification Specification
        {
            get { return m_spec; }
        }

        public bool Contains(string partType, NominalDiameter nd)
        {
            return Find(partType, nd) != null;
        }

        /// <summary>
        /// Throws KeyNotFoundException for a missing pair instead of returning null; call Contains
        /// first when absence is expected.
        /// </summary>
        public PartTypeUsePriority this[string partType, NominalDiameter nd]
        {
            get
            {
                PartTypeUsePriority item = Find(partType, nd);
                if (item == null)
                    throw new KeyNotFoundException("No part priority for " + partType + " at " + nd + ".");
                return item;
            }
        }

        /// <summary>
        /// PartType is compared with ordinal string equality, so case matters, and the size is
        /// compared with NominalDiameter.Equals; returns null when nothing matches.
        /// </summary>
        private PartTypeUsePriority Find(string partType, NominalDiameter nd)
        {
            return m_items.Find(delegate (PartTypeUsePriority item)
            {
                return item.PartType == partType && item.ND.Equals(nd);
            });
        }

        /// <summary>
        /// The duplicate check throws before anything changes, so a rejected item raises no
        /// notification and gets no owner.
        /// </summary>
        public void Add(PartTypeUsePriority item)
        {
            if (Contains(item.PartType, item.ND))
                throw new ArgumentException("A part priority for " + item.PartType + " at " + item.ND + " is already set.");
            m_items.Add(item);
            // Owner is set only after the item is stored; from then on, assigning
            // PartFamilyUseOrder notifies the spec.
            item.Owner = this;
            m_spec.FireNotesOperationOccurred(
                (short)PipePartSpecification.PartPrioritesOperation.PartPrioritesOperationPartPriorityCreated, item);
        }

        public bool Remove(string partType, NominalDiameter nd)
        {
            PartTypeUsePriority item = Find(partType, nd);
            // An unknown pair returns false and raises no notification.
            if (item == null)
                return false;
            m_items.Remove(item);
            // Clearing Owner stops a detached item from logging later edits against this spec.
            item.Owner = null;
            m_spec.FireNotesOperationOccurred(
                (short)PipePartSpecification.PartPrioritesOperation.PartPrioritesOperationPartPriorityRemoved, item);
            return true;
        }
    }

    /// <summary>
    /// The order in which part families are preferred for one part type at one size.
    /// </summary>
    public class PartTypeUsePriority
    {
        private string m_partType;
        private NominalDiameter m_nd;
        /// <summary>
        /// Only assigning a new list notifies; adding to the list returned by the getter changes it
        /// in place without any notification.
        /// </summary>
        private ArrayList m_order = new ArrayList();
        private PartTypeUsePriorities m_owner;

        public PartTypeUsePriority(string partType, NominalDiameter nd)
        {
            m_partType = partType;
            m_nd = nd;
        }

        public string PartType
        {
            get { return m_partType; }
        }

        public NominalDiameter ND
        {
            get { return m_nd; }
        }

        internal PartTypeUsePriorities Owner
        {
            set { m_owner = value; }
        }

        /// <summary>
        /// SpecPartReference entries, most preferred first. Setting it notifies before the change,
        /// so the old order is what Undo restores.
        /// </summary>
        public ArrayList PartFamilyUseOrder
        {
            get { return m_order; }
            set
            {
                // While no owner is set, for example when the order is filled before Add, the
                // change is not reported.
                if (m_owner != null)
                    m_owner.Specification.FireNotesOperationOccurred(
                        (short)PipePartSpecification.PartPrioritesOperation.PartPrioritesOperationPartPriorityModified, this);
                m_order = value;
            }
        }
    }

    /// <summary>
    /// The settings of a specification. They live with the open specification.
    /// </summary>
    public class SpecSettings
    {
        /// <summary>
        /// Built once in the constructor, like the priorities in PartPriorities.
        /// </summary>
        private AliasNames m_aliasNames;

        public SpecSettings(PipePartSpecification spec)
        {
            m_aliasNames = new AliasNames(spec);
        }

        public AliasNames AliasNames
        {
            get { return m_aliasNames; }
        }
    }

    public class AliasNames : PnPGenericNamedCollection<AliasName>
    {
        private PipePartSpecification m_spec;

        internal AliasNames(PipePartSpecification spec)
        {
            m_spec = spec;
        }

        internal PipePartSpecification Specification
        {
            get { return m_spec; }
        }

        public override void Add(AliasName item)
        {
            // If base.Add throws, the notification is skipped, so only items that were really
            // stored are reported.
            base.Add(item);
            m_spec.FireNotesOperationOccurred(
                (short)PipePartSpecification.AliasNameOperation.AliasNameOperationAliasNameCreated, item);
        }

        public override bool Remove(AliasName item)
        {
            bool removed = base.Remove(item);
            // A failed removal raises no notification.
            if (removed)
                m_spec.FireNotesOperationOccurred(
                    (short)PipePartSpecification.AliasNameOperation.AliasNameOperationAliasNameRemoved, item);
            return removed;
        }

        public override bool Remove(string name)
        {
            // Short-circuits on an unknown name, so the indexer is never called for it. Known
            // names go through Remove(AliasName), so the removal is reported once.
            return Contains(name) && Remove(this[name]);
        }
    }

    /// <summary>
    /// Another name by which a specification item is known.
    /// </summary>
    public class AliasName : PnPCollectionItem
    {
        private string m_alias;

        public AliasName(string name, string alias)
        {
            this.Name = name;
            m_alias = alias;
        }

        /// <summary>
        /// Setting it notifies before the change, so the old alias is what Undo restores.
        /// </summary>
        public string Alias
        {
            get { return m_alias; }
            set
            {
                // Notifies only when the owner is an AliasNames; a free alias, or one held by
                // another collection type, changes silently.
                AliasNames owner = this.Owner as AliasNames;
                if (owner != null)
                    owner.Specification.FireNotesOperationOccurred(
                        (short)PipePartSpecification.AliasNameOperation.AliasNameOperationAliasNameModified, this);
                m_alias = value;
            }
        }
    }
}
