/*
 * Checks that branch tables and notes are stored and restored. AcceptChanges fixes the current
 * state, and RejectChanges returns to it. Reopening the file shows what was written. XML export
 * and import round trip for both a file and a stream.
 */
using System.IO;
using Autodesk.ProcessPower.Common;
using Autodesk.ProcessPower.PartsRepository.Specification;
using Xunit;

namespace PipePartsRepository.Tests
{
    public class StorageTests : SampleSpecTest
    {
        /// <summary>
        /// Adds one symbol holding a single Reducer reference of family "R", with no family id, and
        /// one row for the size pair that lists only that symbol.
        /// </summary>
        private static void AddSymbolAndRow(SpecBranchTable table, string symbol, NominalDiameter header,
            NominalDiameter branch)
        {
            BranchSymbol bs = new BranchSymbol(symbol);
            bs.BranchPartReferences.Add(new BranchPartReference(new SpecPartReference("Reducer", "R", null)));
            table.BranchSymbols.Add(bs);
            BranchTableItem row = new BranchTableItem(header, branch);
            row.Branches.Add(symbol);
            table.Branches.Add(row);
        }

        /// <summary>
        /// Fails unless the table holds exactly one symbol, one part reference, one row and one
        /// symbol name in that row, all matching the arguments.
        /// </summary>
        private static void AssertHoldsOnly(SpecBranchTable table, string symbol, NominalDiameter header,
            NominalDiameter branch)
        {
            BranchSymbol bs = Assert.Single(table.BranchSymbols);
            Assert.Equal(symbol, bs.Name);
            Assert.Equal("Reducer", ((BranchPartReference)Assert.Single(bs.BranchPartReferences)).PartReference.PartType);
            BranchTableItem row = Assert.Single(table.Branches);
            Assert.Equal(header, row.Header);
            Assert.Equal(branch, row.Branch);
            Assert.Equal(symbol, Assert.Single(row.Branches));
        }

        [Fact]
        public void BranchTableStoredRejectedAndReopened()
        {
            PipePartSpecification spec = NewSpec();
            AddSymbolAndRow(spec.BranchTable, "R", In6, In4);
            // Only the first symbol and row are accepted; the second pair is added after this
            // point.
            spec.BranchTable.AcceptChanges();
            AddSymbolAndRow(spec.BranchTable, "R2", In4, In2);

            // RejectChanges drops everything added since AcceptChanges, so only R and its row
            // remain.
            spec.BranchTable.RejectChanges();
            AssertHoldsOnly(spec.BranchTable, "R", In6, In4);

            // The reopened spec holds the accepted content, so that content reached the file.
            spec = Reopen(spec);
            AssertHoldsOnly(spec.BranchTable, "R", In6, In4);
        }

        [Fact]
        public void NotesAddedChangedAndRemoved()
        {
            PipePartSpecification spec = NewSpec();
            GroupNote first = new GroupNote("N1", "Weld all tees");
            spec.Notes.Add(first);
            spec.Notes.Add(new GroupNote("N2", "Shop test"));
            spec.Notes.Add(new GroupNote("N3", "Field test"));

            // The indexer finds a note by name, and the setter changes its text in place.
            spec.Notes["N2"].Note = "Shop test at 1.5 times design";
            Assert.Equal("Shop test at 1.5 times design", spec.Notes["N2"].Note);
            // Adding a note links it to the spec.
            Assert.Same(spec, first.Specification);

            // Removal works both by item and by name, and each returns true for a note that is
            // present.
            Assert.True(spec.Notes.Remove(first));
            Assert.True(spec.Notes.Remove("N3"));
            Assert.Equal("N2", Assert.Single(spec.Notes).Name);
        }

        [Fact]
        public void NotesStoredRejectedAndReopened()
        {
            PipePartSpecification spec = NewSpec();
            spec.Notes.Add(new GroupNote("N1", "Weld all tees"));
            // The text edit and the second note come after this point, so RejectChanges undoes
            // both.
            spec.Notes.AcceptChanges();
            spec.Notes["N1"].Note = "changed";
            spec.Notes.Add(new GroupNote("N2", "Shop test"));

            spec.Notes.RejectChanges();
            Assert.Equal("Weld all tees", Assert.Single(spec.Notes).Note);

            spec = Reopen(spec);
            Assert.Equal("Weld all tees", Assert.Single(spec.Notes).Note);
        }

        [Fact]
        public void BranchTableXmlFileRoundTrip()
        {
            // A table built without a spec is enough for the XML export.
            SpecBranchTable table = new SpecBranchTable();
            AddSymbolAndRow(table, "R", In6, In4);
            string file = Path.GetTempFileName();

            // GetTempFileName has already created the file, and ToXmlFile writes over it.
            table.ToXmlFile(file);
            SpecBranchTable back = SpecBranchTable.FromXmlFile(file);
            File.Delete(file);

            AssertHoldsOnly(back, "R", In6, In4);
        }

        [Fact]
        public void NotesXmlStreamRoundTrip()
        {
            SpecNotes notes = new SpecNotes();
            notes.Add(new GroupNote("N1", "Weld all tees"));
            notes.Add(new GroupNote("N2", "Shop test"));
            MemoryStream stream = new MemoryStream();

            notes.ToXmlStream(stream);
            // Writing leaves the stream at its end, so it is rewound before reading.
            stream.Position = 0;
            SpecNotes back = SpecNotes.FromXmlStream(stream);

            // Names and texts come back in the order they were added.
            Assert.Collection(back,
                n => Assert.Equal(("N1", "Weld all tees"), (n.Name, n.Note)),
                n => Assert.Equal(("N2", "Shop test"), (n.Name, n.Note)));
        }
    }
}
