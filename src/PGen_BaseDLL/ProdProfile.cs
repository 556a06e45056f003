/*
 * Empty class passed as the profile argument of DoGraph.
 */
namespace Library
{
    public class ProdProfile
    {
    }
}
