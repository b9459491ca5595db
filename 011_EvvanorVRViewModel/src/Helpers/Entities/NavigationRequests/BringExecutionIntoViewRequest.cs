using System;

namespace Evvanor.VR.ViewModel.Helpers.Entities
{
    /// <summary>
    /// Request to bring an execution inot view by the specified execution time.
    /// </summary>
    public class BringExecutionIntoViewRequest
    {
        #region private memebsers

        private DateTime _execution;

        #endregion

        #region constructors

        public BringExecutionIntoViewRequest(DateTime execution)
        {
            _execution = execution;
        }

        #endregion

        #region public properties

        public DateTime Execution { get { return _execution; } set { _execution = value; } }

        #endregion
    }
}
