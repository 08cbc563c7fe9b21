/*
 * Declares an internal class, My_Half_edge, that holds no members.
 */
namespace MantisLOD
{
    class My_Half_edge
    {
    }
}
