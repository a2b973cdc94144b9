/*
 * Declares the shared interface for LCA objects, requiring a ToString member.
 */
namespace SeltaDex.LCA
{
    public interface ISeltaDex
    {
        string ToString();
    }
}
