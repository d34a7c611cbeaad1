/*
 * An ordered, indexable list of tickets that adds nothing to Collection<T>.
 */
using System.Collections.ObjectModel;

namespace DiscoveryWCF
{
    public class PrinterIdentificationTicketCollection : Collection<PrinterIdentificationTicket>
    {
    }
}
