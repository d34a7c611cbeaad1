/*
 * A plain Collection of IPRange with no members of its own.
 */
using System.Collections.ObjectModel;

namespace IXVEVO.IndependentDiscovery
{
    public class IPRangeCollection : Collection<IPRange>
    {
    }
}
