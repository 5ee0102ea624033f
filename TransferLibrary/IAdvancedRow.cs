namespace TransferLibrary
{
    /// <summary>
    /// Interface for GUI model. Component could be stored in DataRow in Form1
    /// </summary>
    public interface IAdvancedRow
    {
        /// <summary>
        /// Lets a grid row hand back the component it shows.
        /// </summary>
        object Component { get; }
    }
}
