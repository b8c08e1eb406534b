/*
 * Captures the data of a JDWP exception event once, when the object is built, as the body of the
 * exceptionInfo response. The type name falls back to "Exception". The description is the
 * exception's own string value, or else its readable string fields joined with ", ". breakMode is
 * "always" when the event has a valid catch location and "unhandled" otherwise. GetExceptionInfo
 * returns that stored body.
 */
using System.Collections.Generic;
using VelreNia.JDWP;
using DAR = QuaveVel.DebugAdapterProtocol.Responses;
using DAT = QuaveVel.DebugAdapterProtocol.Types;

namespace QuaveVel.VsCodeDebuggerAdapter.Types
{
    /// <summary>
    /// The exception the PL/SQL code raised, read while the thread is stopped on it
    /// </summary>
    internal class DAException
    {
        /// <summary>
        /// Built in the constructor; every call to GetExceptionInfo returns this same object.
        /// </summary>
        private readonly DAR.ExceptionInfoResponseBody _info;

        internal DAException(JDWPExceptionEvent exEvent)
        {
            // Defaults kept when the exception object or its type name cannot be read.
            string typeName = "Exception";
            string description = string.Empty;
            if (exEvent.GetException(out JDWPRefValue exception))
            {
                if (exception.GetTypeName(out string name) && !string.IsNullOrEmpty(name))
                {
                    typeName = name;
                }
                description = ReadDescription(exception);
            }
            string location = null;
            // The location string becomes the stackTrace; it stays null when there is no location
            // or it cannot be read.
            if (exEvent.Location != null && exEvent.Location.GetLocationString(out string strLocation))
            {
                location = strLocation;
            }
            // A catch location counts only with a non-negative code index and a valid class id.
            _info = new DAR.ExceptionInfoResponseBody()
            {
                exceptionId = typeName,
                description = description,
                breakMode = exEvent.CatchLocation != null && exEvent.CatchLocation.CodeIndex >= 0 && JDWPUtils.IsValidID(exEvent.CatchLocation.ClassID) ? "always" : "unhandled",
                details = new DAT.ExceptionDetails()
                {
                    message = description,
                    typeName = typeName,
                    stackTrace = location
                }
            };
        }

        /// <summary>
        /// Example: no string value, and fields reading "A", an unreadable int and "B", gives "A,
        /// B"; no readable field gives an empty string.
        /// </summary>
        private static string ReadDescription(JDWPRefValue exception)
        {
            if (exception.GetValue(out string value) && !string.IsNullOrEmpty(value))
            {
                return value;
            }
            List<string> parts = new List<string>();
            if (exception.GetReferenceType(out JDWPRefType refType) && refType.GetFields(out List<JDWPField> fields))
            {
                // field by field: a field the value classes cannot read (e.g. an int code) leaves the others readable
                foreach (JDWPField field in fields)
                {
                    if (exception.GetValueOfField(field, out JDWPValue fieldValue) && fieldValue.GetValue(out string text) && !string.IsNullOrEmpty(text))
                    {
                        parts.Add(text);
                    }
                }
            }
            return string.Join(", ", parts);
        }

        internal DAR.ExceptionInfoResponseBody GetExceptionInfo()
        {
            return _info;
        }
    }
}
