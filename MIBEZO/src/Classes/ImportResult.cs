/*
 * Carries an import outcome of success, failure with a message, or cancellation. A cancelled
 * result leaves IsSuccess false, so callers should check IsCancelled before treating it as an
 * error.
 */
namespace MIBEZO.Classes
{
    /// <summary>
    /// Result of IFC import operation
    /// </summary>
    public class ImportResult
    {
        public bool IsSuccess { get; set; }
        public string ErrorMessage { get; set; }
        public bool IsCancelled { get; set; }

        public static ImportResult Success() => new ImportResult { IsSuccess = true };
        public static ImportResult Failure(string message) => new ImportResult { IsSuccess = false, ErrorMessage = message };
        public static ImportResult Cancelled() => new ImportResult { IsCancelled = true };
    }
}
