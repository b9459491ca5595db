namespace Evvanor.Common.Utility.DataGeneration
{
    /// <summary>
    /// Defines a case modification for generated string data.
    /// </summary>
    public enum StringCase {

        /// <summary>
        /// No Change
        /// </summary>
        None, 
        
        /// <summary>
        /// Upper Case
        /// </summary>
        Upper, 

        /// <summary>
        /// Lower case
        /// </summary>
        Lower
    }
}
