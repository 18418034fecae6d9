/*
 * Names the three operation kinds: optimization, generalize and finalize.
 */
namespace GarsaNex.CLI
{
    enum OperationType
    {
        Optimization,
        Generalize,
        Finalize
    };
}
