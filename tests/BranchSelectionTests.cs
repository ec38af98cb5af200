/*
 * Tests branch selection on specifications built from the sample data. A branch table holds
 * symbols, each an ordered list of part references, and rows keyed by header and branch size that
 * list allowed symbol names. SelectBranches turns a row into one entry per symbol that yields
 * parts for that size pair. Each test builds a table, calls SelectBranches, and compares catalog
 * ids. Other tests cover family use priorities, an alternative spec, Purge, and how SelectParts
 * reports a missing catalog id.
 */
using System.Collections.Generic;
using Autodesk.ProcessPower.Common;
using Autodesk.ProcessPower.PartsRepository;
using Autodesk.ProcessPower.PartsRepository.Specification;
using Xunit;

namespace PipePartsRepository.Tests
{
    public class BranchSelectionTests : SampleSpecTest
    {
        /// <summary>
        /// Passed as the family id next to the family name "B" when a use order is built.
        /// </summary>
        private const string FamilyB = "bbbbbbbb-0000-0000-0000-00000000000b";

        /// <summary>
        /// Each reference names only a part type, with an empty family name and a null family id,
        /// so any family can fill that slot. References keep the order of partTypes.
        /// </summary>
        private static void AddSymbol(SpecBranchTable table, string name, params string[] partTypes)
        {
            BranchSymbol symbol = new BranchSymbol(name);
            foreach (string partType in partTypes)
                symbol.BranchPartReferences.Add(
                    new BranchPartReference(new SpecPartReference(partType, string.Empty, null)));
            table.BranchSymbols.Add(symbol);
        }

        /// <summary>
        /// Symbol names are stored as given and are not checked against the table's symbols, as the
        /// Purge test shows.
        /// </summary>
        private static void AddRow(SpecBranchTable table, NominalDiameter header, NominalDiameter branch,
            params string[] symbols)
        {
            BranchTableItem row = new BranchTableItem(header, branch);
            row.Branches.AddRange(symbols);
            table.Branches.Add(row);
        }

        /// <summary>Each symbol found, as "symbol: catalog ids of its parts".</summary>
        private static List<string> Found(BranchTableQueryResults results)
        {
            // Each entry reads "symbol: ids", for example "TR: TEE-A-6 RED-6x4". A part that is
            // not a SpecPart, such as a PartTypeReference, fails the cast, so tests that expect
            // references read Parts directly.
            List<string> found = new List<string>();
            foreach (BranchParts bp in results.Branches)
            {
                List<string> ids = new List<string>();
                foreach (AbstractPart part in bp.Parts)
                    ids.Add(((SpecPart)part).CatalogId);
                found.Add(bp.SymbolId + ": " + string.Join(" ", ids));
            }
            return found;
        }

        private static List<string> CatalogIds(PartQueryResults results)
        {
            List<string> ids = new List<string>();
            // NextPart returns null once the results are used up.
            for (Part part = results.NextPart(); part != null; part = results.NextPart())
                ids.Add(((SpecPart)part).CatalogId);
            return ids;
        }

        [Fact]
        public void ReducingTeeOrTeeAndReducerMakeTheBranch()
        {
            PipePartSpecification spec = NewSpec();
            AddSymbol(spec.BranchTable, "RT", "ReducingTee");
            AddSymbol(spec.BranchTable, "TR", "Tee", "Reducer");
            // Symbols come back in row order, and each one lists its parts slot by slot: TR yields
            // the 6 in tee and then the 6x4 reducer.
            AddRow(spec.BranchTable, In6, In4, "RT", "TR");

            Assert.True(spec.BranchTable.IsValidBranch(In6, In4));
            Assert.Equal(new[] { "RT: RTEE-6x4", "TR: TEE-A-6 RED-6x4" },
                Found(spec.BranchTable.SelectBranches(In6, In4, null)));
        }

        [Fact]
        public void BranchLargerThanHeaderOrMissingCellGivesNothing()
        {
            PipePartSpecification spec = NewSpec();
            AddSymbol(spec.BranchTable, "T", "Tee");
            // The row exists, but its branch is larger than its header, so the call returns
            // nothing; the 2x2 call has no row at all.
            AddRow(spec.BranchTable, In4, In6, "T");

            Assert.Empty(spec.BranchTable.SelectBranches(In4, In6, null).Branches);
            Assert.Empty(spec.BranchTable.SelectBranches(In2, In2, null).Branches);
        }

        [Fact]
        public void PartTypeTheSpecLacksComesBackAsReference()
        {
            PipePartSpecification spec = NewSpec();
            AddSymbol(spec.BranchTable, "OL", "Olet");
            AddRow(spec.BranchTable, In6, In2, "OL");

            // The sample spec has no Olet part, so the slot is filled by a PartTypeReference that
            // carries only the part type.
            BranchParts[] found = spec.BranchTable.SelectBranches(In6, In2, null).Branches;
            PartTypeReference reference = Assert.IsType<PartTypeReference>(Assert.Single(found).Parts[0]);
            Assert.Equal("Olet", reference.PartType);
        }

        [Fact]
        public void SymbolThatNeverReachesTheBranchIsLeftOut()
        {
            PipePartSpecification spec = NewSpec();
            AddSymbol(spec.BranchTable, "TR", "Tee", "Reducer");
            AddSymbol(spec.BranchTable, "TRR", "Tee", "Reducer", "Reducer");
            AddRow(spec.BranchTable, In6, In2, "TR");

            // The 6x4 reducer is the closest oversize, so TR ends at 4 and TRR goes on to 2.
            Assert.False(spec.BranchTable.IsValidBranch(In6, In2));
            // The indexer returns the stored row, so adding to its Branches changes the table in
            // place.
            spec.BranchTable.Branches[In6, In2].Branches.Add("TRR");
            Assert.Equal(new[] { "TRR: TEE-A-6 RED-6x4 RED-4x2" },
                Found(spec.BranchTable.SelectBranches(In6, In2, null)));
        }

        [Fact]
        public void FamilyUseOrderPicksItsFamilyFirst()
        {
            PipePartSpecification spec = NewSpec();
            AddSymbol(spec.BranchTable, "T", "Tee");
            AddRow(spec.BranchTable, In6, In6, "T");
            AddRow(spec.BranchTable, In4, In4, "T");
            // With no priority set, the 6 in tee comes from family A.
            Assert.Equal(new[] { "T: TEE-A-6" }, Found(spec.BranchTable.SelectBranches(In6, In6, null)));

            // Priorities are keyed by size as well as by type, so each size needs its own entry.
            foreach (NominalDiameter size in new[] { In6, In4 })
            {
                PartTypeUsePriority priority = new PartTypeUsePriority("Tee", size);
                // The order is filled before Add, while the priority has no owner, so no
                // modification is reported.
                priority.PartFamilyUseOrder.Add(new SpecPartReference("Tee", "B", FamilyB));
                spec.PartPriorities.PartUsePriorites.Add(priority);
            }

            Assert.Equal(new[] { "T: TEE-B-6" }, Found(spec.BranchTable.SelectBranches(In6, In6, null)));
            // Family B has no 4 in tee, so the second pass takes one of another family.
            Assert.Equal(new[] { "T: TEE-A-4" }, Found(spec.BranchTable.SelectBranches(In4, In4, null)));
        }

        [Fact]
        public void AlternativeSpecFillsASizeTheSpecLacks()
        {
            PipePartSpecification spec = NewSpec();
            // The extra SQL gives only the alternative spec a 3 in tee with three 3 in ports; the
            // main spec has no tee at 3.
            PipePartSpecification alternative = NewSpec(
                "INSERT INTO PnPBase VALUES (20, 'Tee');" +
                "INSERT INTO Tee VALUES (20, 'aaaaaaaa-0000-0000-0000-00000000000a', 3, 'in', 'TEE-A-3');" +
                "INSERT INTO Port(PartId, NominalDiameter, NominalUnit) VALUES (20, 3, 'in'), (20, 3, 'in'), (20, 3, 'in');");
            AddSymbol(spec.BranchTable, "T", "Tee");
            AddRow(spec.BranchTable, In3, In3, "T");

            Assert.Empty(spec.BranchTable.SelectBranches(In3, In3, null).Branches);
            Assert.Equal(new[] { "T: TEE-A-3" }, Found(spec.BranchTable.SelectBranches(In3, In3, alternative)));
        }

        [Fact]
        public void PurgeDropsRowsForSizesNoPartHas()
        {
            PipePartSpecification spec = NewSpec();
            // Neither row has a matching symbol, so Purge judges rows by sizes alone. The 6x4 row
            // stays and the 8x6 row goes, so the sample data has parts at 6 and 4 but none at 8.
            AddRow(spec.BranchTable, In6, In4, "RT");
            AddRow(spec.BranchTable, In8, In6, "RT");

            spec.BranchTable.Purge();

            Assert.Equal(1, spec.BranchTable.Branches.Count);
            Assert.True(spec.BranchTable.Branches.Contains(In6, In4));
        }

        [Fact]
        public void CatalogIdOfReturnedParts()
        {
            // The extra tee is the only 8 in tee, and its catalog id column is NULL.
            PipePartSpecification spec = NewSpec(
                "INSERT INTO PnPBase VALUES (20, 'Tee');" +
                "INSERT INTO Tee VALUES (20, 'aaaaaaaa-0000-0000-0000-00000000000a', 8, 'in', NULL);");

            Assert.Equal(new[] { "TEE-A-6", "TEE-B-6" }, CatalogIds(spec.SelectParts("Tee", In6)));
            // A NULL catalog id comes back as an empty string, not null.
            Assert.Equal(new[] { "" }, CatalogIds(spec.SelectParts("Tee", In8)));
        }
    }
}
