using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.Common;

namespace Autodesk.ProcessPower.PartsRepository
{
    /// <summary>
    /// A store of parts in a PnP database, with an undo log of the changes made to it.
    /// </summary>
    public abstract class PartsRepository
    {
        private PnPDatabase m_database;
        private Stack<KeyValuePair<RepositoryOperationSerializer, SerializationInfo>> m_undoLog =
            new Stack<KeyValuePair<RepositoryOperationSerializer, SerializationInfo>>();
        private bool m_reverting;

        protected PartsRepository(PnPDatabase database)
        {
            m_database = database;
        }

        public PnPDatabase Database
        {
            get { return m_database; }
        }

        /// <summary>
        /// Records an operation. Its data is captured at once, since notifications come before the
        /// change they tell of. Nothing is recorded while an operation is being reverted.
        /// </summary>
        protected void LogOperation(RepositoryOperationSerializer op)
        {
            if (m_reverting)
                return;
            SerializationInfo info = new SerializationInfo(op.GetType(), new FormatterConverter());
            op.GetObjectData(info, new StreamingContext());
            m_undoLog.Push(new KeyValuePair<RepositoryOperationSerializer, SerializationInfo>(op, info));
        }

        protected void ClearUndoLog()
        {
            m_undoLog.Clear();
        }

        /// <summary>
        /// Reverts the latest recorded operation. Returns false when there is none.
        /// </summary>
        public bool Undo()
        {
            if (m_undoLog.Count == 0)
                return false;
            KeyValuePair<RepositoryOperationSerializer, SerializationInfo> entry = m_undoLog.Pop();
            m_reverting = true;
            try
            {
                entry.Key.DBRevertOperations(entry.Value, this);
            }
            finally
            {
                m_reverting = false;
            }
            return true;
        }
    }

    /// <summary>
    /// One recorded repository operation: its code, the object it acted on, and how to revert it.
    /// </summary>
    [Serializable]
    public abstract class RepositoryOperationSerializer : ISerializable
    {
        private const string OperationCodeKey = "OperationCode";

        protected short m_opcode;
        protected SerializationInfo m_info;
        [NonSerialized]
        private object m_obj;

        protected RepositoryOperationSerializer(short opcode, object obj)
        {
            m_opcode = opcode;
            m_obj = obj;
        }

        protected RepositoryOperationSerializer(SerializationInfo info, StreamingContext context)
        {
            m_opcode = info.GetInt16(OperationCodeKey);
        }

        public short OperationCode
        {
            get { return m_opcode; }
        }

        public object ObjectData
        {
            get { return m_obj; }
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(OperationCodeKey, m_opcode);
        }

        public abstract void DBRevertOperations(SerializationInfo info, PartsRepository pr);
    }

    public abstract class AbstractPart
    {
        private string m_partType;

        protected AbstractPart(string partType)
        {
            m_partType = partType;
        }

        public string PartType
        {
            get { return m_partType; }
        }
    }

    /// <summary>
    /// Stands for a part type that the repository does not hold.
    /// </summary>
    public class PartTypeReference : AbstractPart
    {
        public PartTypeReference(string partType)
            : base(partType)
        {
        }
    }

    public class Port
    {
        private NominalDiameter m_nd;

        internal Port(PnPRow row)
        {
            m_nd = new NominalDiameter(Convert.ToDouble(row["NominalDiameter"]), (string)row["NominalUnit"]);
        }

        public NominalDiameter NominalDiameter
        {
            get { return m_nd; }
        }
    }

    /// <summary>
    /// A part held in the repository: its row in its part-type table and its ports.
    /// </summary>
    public class Part : AbstractPart
    {
        private PartsRepository m_repository;
        private PnPRow m_row;
        private List<Port> m_ports;

        public Part(PartsRepository repository, PnPRow row)
            : base(row.Table.Name)
        {
            m_repository = repository;
            m_row = row;
        }

        public Part(PartsRepository repository, int pnpId)
            : this(repository, repository.Database.GetRow(pnpId))
        {
        }

        public PnPRow Row
        {
            get { return m_row; }
        }

        /// <summary>
        /// The ports in PnPID order; the last one is the outlet.
        /// </summary>
        public List<Port> Ports
        {
            get
            {
                if (m_ports == null)
                {
                    m_ports = new List<Port>();
                    using (PnPSelectFilter filter = m_repository.Database.Tables["Port"].PrepareFilter("PartId=:ID"))
                    {
                        filter.Parameters["ID"].Value = m_row["PnPID"];
                        foreach (PnPRow row in filter.SelectRows())
                            m_ports.Add(new Port(row));
                    }
                }
                return m_ports;
            }
        }
    }

    /// <summary>
    /// The parts a query found, handed out one at a time.
    /// </summary>
    public class PartQueryResults : IDisposable
    {
        private IEnumerator<Part> m_parts;

        public PartQueryResults(IEnumerable<Part> parts)
        {
            m_parts = parts.GetEnumerator();
        }

        /// <summary>
        /// Returns the next part, or null at the end.
        /// </summary>
        public Part NextPart()
        {
            return m_parts.MoveNext() ? m_parts.Current : null;
        }

        public void Dispose()
        {
            m_parts.Dispose();
        }
    }
}
