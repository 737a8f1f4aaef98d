namespace ValsaNix.ViewModels.Adhoc.Style
{
    /// <summary>
    /// Describes an object capable of number formatting to certain formats
    /// </summary>
    public interface IFormat
    {
        /// <summary>
        /// Returns true if the received format is handled by the <see cref="IFormat"/>
        /// </summary>
        bool CanHandle(string rawformat);
        
        /// <summary>
        /// Returns the value formatted to the rawFormat given
        /// </summary>
        string GetFormattedString(double value);
    }

    /// <summary>
    /// Supplies <see cref="IFormat"/> object depending on the rawFormat given
    /// </summary>
    public interface IFormatFinder
    {
        /// <summary>
        /// Returns the correct <see cref="IFormat"/> to handle the received rawFormat 
        /// </summary>
        IFormat GetFormat(string rawFormat);
    }
}
