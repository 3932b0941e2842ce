/*
 * Checks the file helper: a write replaces the file, a read gives the text back with one line end,
 * and null arguments throw.
 */
using System;
using System.IO;
using Xunit;

namespace ComponenteBroker.Tests
{
    public class UtilFileTests
    {
        [Fact]
        public void WriteThenRead_GivesTheTextWithOneLineEnd_OverwritingTheFile()
        {
            string path = Path.GetTempFileName();

            // The second text is shorter, so any tail left over from the first write would show in
            // the read.
            UtilFile.WriteAllText("primero, y mas largo", path);
            UtilFile.WriteAllText("segundo", path);

            Assert.Equal("segundo" + Environment.NewLine, UtilFile.ReadAllText(path));
            File.Delete(path);
        }

        [Fact]
        public void NullArguments_Throw_AndAnEmptyPathReadsEmpty()
        {
            Assert.Throws<ArgumentNullException>(() => UtilFile.ReadAllText(null));
            // An empty path is expected to read as empty text, not throw.
            Assert.Equal("", UtilFile.ReadAllText(""));
            Assert.Throws<ArgumentNullException>(() => UtilFile.WriteAllText(null, "x.txt"));
            Assert.Throws<ArgumentNullException>(() => UtilFile.WriteAllText("texto", null));
        }
    }
}
