using System.IO;
using AutomationModel;
using WELRORA.CondorSigma;
using Xunit;

namespace CondorSigma.Tests.AutomationModel
{
    /// <summary>
    /// The fiducial editor's export and import: a mark written to a file comes back with its
    /// name, order and relative position offset.
    /// </summary>
    public class FiducialExportImportTests
    {
        [Fact]
        public void FiducialExportImport_KeepsTheRelativePositionOffset()
        {
            var exported = new Fiducial("Fiducial", 2) { RelativePositionOffset = new Position { x = 1.5, y = -2, z = 0.25, p = 3 } };
            string file = Path.GetTempFileName();
            try
            {
                exported.ExportFiducial(file);
                var imported = new Fiducial();
                imported.ImportFiducial(file);

                Assert.Equal("Fiducial 2", imported.FiducialName);
                Assert.Equal(2, imported.Order);
                Assert.Equal(exported.RelativePositionOffset, imported.RelativePositionOffset);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
