using TransferLibrary.Interfaces;

namespace TransferLibrary.Steps
{
    /// <summary>
    /// A snapshot of a transfer's state text, its details and its error.
    /// </summary>
    public class Progress : IProgress
    {
        private readonly IProgressDetail[] details;

        public string State { get; private set; }
        public Error Error { get; private set; }

        public Progress(string state, IProgressDetail[] details, Error error = null)
        {
            State = state;
            this.details = details;
            Error = error;
        }

        public IProgressDetail[] GetDetails()
        {
            return details;
        }
    }
}
