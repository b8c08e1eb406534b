/*
 * Holds one compile error or warning: sequence, line and column, message text and number, severity
 * and object type, all exposed through read-only properties. GetErrors builds one per row with the
 * full constructor, and Clone copies one. The parameterless constructor gives zeros, empty strings
 * and Error severity.
 */
using System.Data.Common;

using Oracle.Tools.Shared.QueryContainer;
using Oracle.Management.Omo;

namespace Oracle.Tools.Shared.DataModel
{
    /// <summary>
    /// Create object to hold Error data, this object will be passed to Output Window control
    /// </summary>
    public class Error
    {
        // error sequentionce number
        private decimal m_sequence;
        // error line number
        private decimal m_lineNumber;
        // error column number
        private decimal m_ColumnNumber;
        // error text message
        private string m_errorText;
        // whether error or warning
        private ErrorType m_errorType;
        /// <summary>
        /// Object type from the error row; empty when the column was null.
        /// </summary>
        private string m_objectType;
        // error message number
        private decimal m_messageNumber;


        internal Error()
        {
            m_sequence = 0;
            m_lineNumber = 0;
            m_ColumnNumber = 0;
            m_errorText = string.Empty;
            m_messageNumber = 0;
            m_errorType = ErrorType.Error;
            m_objectType = string.Empty;
        }

        internal Error(decimal sequence, decimal lineNo, decimal columnNo, string errorTxt, decimal messageNo, ErrorType errType, string objType)
        {
            m_sequence = sequence;
            m_lineNumber = lineNo;
            m_ColumnNumber = columnNo;
            m_errorText = errorTxt;
            m_messageNumber = messageNo;
            m_errorType = errType;
            m_objectType = objType;
        }
        public decimal Sequence
        {
            get { return m_sequence; }
        }
        public decimal LineNumber
        {
            get { return m_lineNumber; }
        }
        public decimal ColumnNumber
        {
            get { return m_ColumnNumber; }
        }
        public string Message
        {
            get { return m_errorText; }
        }
        public decimal MessageNumber
        {
            get { return m_messageNumber; }
        }
        public ErrorType ErrorType
        {
            get { return m_errorType; }
        }
        public string ObjectType
        {
            get { return m_objectType; }
        }

        /// <summary>
        /// Copies every field into a new instance made with the parameterless constructor. It
        /// returns object, so callers cast back to Error, and the string fields share the same
        /// references.
        /// </summary>
        internal object Clone()
        {
            return new Error()
            {
                m_sequence = this.m_sequence,
                m_lineNumber = this.m_lineNumber,
                m_ColumnNumber = this.m_ColumnNumber,
                m_errorText = this.m_errorText,
                m_errorType = this.m_errorType,
                m_objectType = this.m_objectType,
                m_messageNumber = this.m_messageNumber
            };
        }
    }
}
