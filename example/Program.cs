/*
 * Builds a specification file by running SampleSpec.sql over a plain SQLite connection, then opens
 * it as a PipePartSpecification. The opened specification adds its own tables where they are
 * missing and loads any stored notes and branch table. AddSymbol and AddRow fill the branch table,
 * and each row is then queried and printed. Reopening shows what was stored, and Undo is tried on
 * a note edit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;
using Autodesk.ProcessPower.Common;
using Autodesk.ProcessPower.PartsRepository;
using Autodesk.ProcessPower.PartsRepository.Specification;

// Makes a specification from SampleSpec.sql, fills its branch table, selects branches, stores the
// table and a note, reopens the file and undoes a note change.
class Program
{
    /// <summary>
    /// NominalDiameter equality compares the value and the exact units text, so these sizes match
    /// stored sizes only where those are also in "in".
    /// </summary>
    static readonly NominalDiameter In2 = new NominalDiameter(2, "in");
    static readonly NominalDiameter In4 = new NominalDiameter(4, "in");
    static readonly NominalDiameter In6 = new NominalDiameter(6, "in");
    static readonly NominalDiameter In8 = new NominalDiameter(8, "in");

    static void Main()
    {
        string file = Path.Combine(Path.GetTempPath(), "SampleSpec.pspx");
        // File.Delete does not throw when the file is absent, so the script always runs on a new,
        // empty database.
        File.Delete(file);
        // Pooling is off so that disposing this connection releases the file before the
        // specification opens it.
        using (SqliteConnection conn = new SqliteConnection("Data Source=" + file + ";Pooling=False"))
        {
            conn.Open();
            SqliteCommand cmd = conn.CreateCommand();
            cmd.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "SampleSpec.sql"));
            cmd.ExecuteNonQuery();
        }

        // The constructor clears the undo log after loading, so nothing it loads can be undone.
        PipePartSpecification spec = new PipePartSpecification(file);
        SpecBranchTable table = spec.BranchTable;
        // A symbol lists the part types that build a branch; for example, TRR is one tee and two
        // reducers.
        AddSymbol(table, "RT", "ReducingTee");
        AddSymbol(table, "TR", "Tee", "Reducer");
        AddSymbol(table, "TRR", "Tee", "Reducer", "Reducer");
        AddRow(table, In6, In4, "RT", "TR");
        AddRow(table, In6, In2, "TR", "TRR");
        AddRow(table, In4, In2, "TR");
        AddRow(table, In8, In6, "TR");

        foreach (BranchTableItem row in table.Branches)
        {
            BranchTableQueryResults results = table.SelectBranches(row.Header, row.Branch, null);
            Console.WriteLine("Branch {0} off header {1}:", results.Branch, results.Header);
            foreach (BranchParts bp in results.Branches)
            {
                List<string> parts = new List<string>();
                foreach (SpecPart part in bp.Parts)
                {
                    List<string> sizes = new List<string>();
                    foreach (Port port in part.Ports)
                        sizes.Add(port.NominalDiameter.ToString());
                    // Port sizes print through NominalDiameter.ToString, so In6 appears as "6 in".
                    parts.Add(string.Format("{0} [{1}] {2}", part.PartType, string.Join(", ", sizes), part.CatalogId));
                }
                Console.WriteLine("  {0}: {1}", bp.SymbolId, string.Join(" + ", parts));
            }
        }
        Console.WriteLine("IsValidBranch({0}, {1}): {2}", In8, In6, table.IsValidBranch(In8, In6));

        table.AcceptChanges();
        spec.Notes.Add(new GroupNote("N1", "Weld all branch connections."));
        spec.Notes.AcceptChanges();
        spec.Close();

        spec = new PipePartSpecification(file);
        Console.WriteLine("Reopened, {0} branch symbols; branch rows:", spec.BranchTable.BranchSymbols.Count);
        foreach (BranchTableItem row in spec.BranchTable.Branches)
        {
            string[] symbols = new string[row.Branches.Count];
            row.Branches.CopyTo(symbols, 0);
            Console.WriteLine("  {0} x {1}: {2}", row.Header, row.Branch, string.Join(", ", symbols));
        }
        // The indexer throws KeyNotFoundException if no note named N1 was loaded from the reopened
        // file.
        GroupNote note = spec.Notes["N1"];
        Console.WriteLine("Note {0}: {1}", note.Name, note.Note);
        note.Note = "Changed text.";
        Console.WriteLine("Changed: {0}", note.Note);
        // Undo reverts the latest operation recorded since the reopen. It returns false when there
        // is none, and that result is ignored here.
        spec.Undo();
        Console.WriteLine("Undone: {0}", note.Note);
        spec.Close();
        // The delete can succeed only because Close released the unpooled connection.
        File.Delete(file);
    }

    static void AddSymbol(SpecBranchTable table, string name, params string[] partTypes)
    {
        BranchSymbol symbol = new BranchSymbol(name);
        foreach (string partType in partTypes)
            symbol.BranchPartReferences.Add(new BranchPartReference(new SpecPartReference(partType, string.Empty, null)));
        table.BranchSymbols.Add(symbol);
    }

    static void AddRow(SpecBranchTable table, NominalDiameter header, NominalDiameter branch, params string[] symbols)
    {
        BranchTableItem row = new BranchTableItem(header, branch);
        // The symbols keep the order given here, and the reopened rows print them in that order.
        row.Branches.AddRange(symbols);
        table.Branches.Add(row);
    }
}
