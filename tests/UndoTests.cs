/*
 * Checks that the spec's Undo reverses the latest logged operation on notes, branch rows, part
 * priorities and aliases, one operation per call. An edit is logged with its old value, so undoing
 * it restores that value. The revert itself is not logged.
 */
using System.Collections;
using System.Linq;
using Autodesk.ProcessPower.PartsRepository.Specification;
using Xunit;

namespace PipePartsRepository.Tests
{
    public class UndoTests : SampleSpecTest
    {
        [Fact]
        public void UndoNoteCreatedChangedRemoved()
        {
            PipePartSpecification spec = NewSpec();
            // A fresh spec has nothing logged, so Undo returns false.
            Assert.False(spec.Undo());

            spec.Notes.Add(new GroupNote("N1", "Weld all tees"));
            spec.Notes["N1"].Note = "changed";
            Assert.True(spec.Undo());
            Assert.Equal("Weld all tees", spec.Notes["N1"].Note);
            // The revert's own change was not logged: the next undo takes back the creation.
            spec.Undo();
            Assert.Equal(0, spec.Notes.Count);

            spec.Notes.Add(new GroupNote("N1", "Weld all tees"));
            spec.Notes.Remove("N1");
            // Undoing the removal brings the note back with its text.
            spec.Undo();
            Assert.Equal("Weld all tees", spec.Notes["N1"].Note);
        }

        [Fact]
        public void UndoBranchRowAddedRemoved()
        {
            PipePartSpecification spec = NewSpec();
            BranchTableItem row = new BranchTableItem(In6, In4);
            row.Branches.AddRange(new[] { "RT", "TR" });

            // The same row object is added again after the first undo removed it.
            spec.BranchTable.Branches.Add(row);
            spec.Undo();
            Assert.False(spec.BranchTable.Branches.Contains(In6, In4));

            spec.BranchTable.Branches.Add(row);
            // The row is removed by its header and branch pair. Undo restores its symbol list in
            // the original order.
            spec.BranchTable.Branches.Remove(In6, In4);
            spec.Undo();
            Assert.Equal(new[] { "RT", "TR" }, spec.BranchTable.Branches[In6, In4].Branches.Cast<string>());
        }

        [Fact]
        public void UndoPartPriorityAddedChangedRemoved()
        {
            PipePartSpecification spec = NewSpec();
            PartTypeUsePriorities priorities = spec.PartPriorities.PartUsePriorites;
            PartTypeUsePriority priority = new PartTypeUsePriority("Tee", In6);
            // The order is filled before Add, while the priority has no owner, so only the Add is
            // logged.
            priority.PartFamilyUseOrder.Add(new SpecPartReference("Tee", "A", "aaaaaaaa-0000-0000-0000-00000000000a"));

            priorities.Add(priority);
            spec.Undo();
            Assert.False(priorities.Contains("Tee", In6));

            priorities.Add(priority);
            // Assigning a new list is logged with the old one, so undo brings back the single
            // reference with its type, name and id.
            priority.PartFamilyUseOrder = new ArrayList();
            spec.Undo();
            SpecPartReference family = (SpecPartReference)Assert.Single(priorities["Tee", In6].PartFamilyUseOrder);
            Assert.Equal(("Tee", "A", "aaaaaaaa-0000-0000-0000-00000000000a"),
                (family.PartType, family.PartFamilyName, family.PartFamilyId));

            // Undoing the removal restores the priority together with its one-entry order.
            priorities.Remove("Tee", In6);
            spec.Undo();
            Assert.Single(priorities["Tee", In6].PartFamilyUseOrder);
        }

        [Fact]
        public void UndoAliasAddedChangedRemoved()
        {
            PipePartSpecification spec = NewSpec();
            AliasNames aliases = spec.SpecSettings.AliasNames;

            aliases.Add(new AliasName("Tee", "Equal tee"));
            spec.Undo();
            Assert.False(aliases.Contains("Tee"));

            aliases.Add(new AliasName("Tee", "Equal tee"));
            // Changing the alias of an owned item is logged with the previous text.
            aliases["Tee"].Alias = "T";
            spec.Undo();
            Assert.Equal("Equal tee", aliases["Tee"].Alias);

            // Removing by name goes through the item overload, so one removal is logged. Undo
            // restores the alias as "Equal tee", the value left by the earlier undo.
            aliases.Remove("Tee");
            spec.Undo();
            Assert.Equal("Equal tee", aliases["Tee"].Alias);
        }
    }
}
