/*
 * Tries to create a spreadsheet document; the result may be null, and out parameters report any
 * errors.
 */
using SpreadsheetWorks;

namespace SELDARIX
{
    public interface ISpreadsheetDocumentFactory
    {
        ISpreadsheetDocument? TryCreate(
            out bool isUsingOpenOffice,
            out Exception? exception,
            out Exception? unoFallbackException
        );
    }
}
