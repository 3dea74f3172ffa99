/*
 * Tests that random matrix draws never repeat. Each ShuffleRowStorage, ShuffleColStorage or
 * ShuffleStorage call is expected to take one value from its list. Drawing as many times as there
 * are values should give every value once and leave the list empty.
 */
using System.Collections.Generic;
using System.Linq;
using AutomationModel;
using Xunit;

namespace CondorSigma.Tests.AutomationModel
{
    /// <summary>
    /// Random matrix rows/columns ('Random' in a Use Matrix entry) are drawn from the run's
    /// MatrixStorage: no value may come twice before the list is refilled.
    /// </summary>
    public class MatrixRandomStorageTests
    {
        [Fact]
        public void MatrixRandomSelection_DrawsEachRowAndColumnOnce()
        {
            var storage = new MatrixStorage
            {
                MatrixName = "M",
                RandomizedRows = new List<int> { 0, 1, 2, 3 },
                RandomizedCols = new List<int> { 0, 1, 2 }
            };

            // Draws are sorted because only which values come out is checked, not their order.
            // Four row draws and three column draws match the list sizes.
            var rows = Enumerable.Range(0, 4).Select(_ => storage.ShuffleRowStorage()).OrderBy(r => r);
            var cols = Enumerable.Range(0, 3).Select(_ => storage.ShuffleColStorage()).OrderBy(c => c);

            Assert.Equal(new[] { 0, 1, 2, 3 }, rows);
            Assert.Equal(new[] { 0, 1, 2 }, cols);
            // Each draw is expected to remove its value, so both lists end empty.
            Assert.Empty(storage.RandomizedRows);
            Assert.Empty(storage.RandomizedCols);
        }

        [Fact]
        public void NestedMatrixSelection_DrawsEachLocationOnceThenNull()
        {
            var storage = new NestedMatrixStorage { MatrixName = "M", Locations = new List<string> { "A|0|0|", "A|1|0|", "A|0|1|" } };

            var drawn = Enumerable.Range(0, 3).Select(_ => storage.ShuffleStorage()).OrderBy(l => l).ToList();

            Assert.Equal(new[] { "A|0|0|", "A|0|1|", "A|1|0|" }, drawn);
            // The three locations are used up, so a fourth draw gives null rather than repeating
            // one.
            Assert.Null(storage.ShuffleStorage());
        }
    }
}
