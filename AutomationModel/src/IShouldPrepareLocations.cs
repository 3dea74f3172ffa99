/*
 * Produces matrix locations; the optional flag restricts the output to matrices only.
 */
using System.Collections.Generic;

namespace AutomationModel
{
    public interface IShouldPrepareLocations
    {
        List<MatrixLocation> PrepareLocations(bool onlyMatrices = false);
    }
}
