/*
 * Matrix kinds with explicit values: Regular 0, LeadFrame 1, Submatrix 2.
 */
namespace AutomationModel
{
    public enum ENMatrixType
    {
        Regular = 0, 
        LeadFrame = 1,
        Submatrix = 2
    }
}
