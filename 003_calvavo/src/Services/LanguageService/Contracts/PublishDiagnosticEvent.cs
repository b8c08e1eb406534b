/*
 * Holds the shared typed event for the textDocument/publishDiagnostics method, whose payload type
 * is PublishDiagnosticParameters.
 */
using ZalraNia.Contract;

namespace ZalraNia.Services.LanguageService.Contracts
{    
    public class PublishDiagnosticEvent
    {
        public static readonly EventStronglyTyped<PublishDiagnosticParameters> Event
            = EventStronglyTyped<PublishDiagnosticParameters>.GetInstance("textDocument/publishDiagnostics");
    }
}
