/*
 * Turns a JDWP stack frame into what the client sees. DAFrameInfo parses the frame's unit
 * signature into program type, schema and name, and maps the type to an ObjectType name.
 * DAStackFrame converts the frame's JDWP line to the client's numbering. It builds the protocol
 * StackFrame once, using its ReferenceID as the id, so the frame must be added to its reference
 * container before the first read. GetScopes splits the variables visible at the frame's location
 * into parameters and locals and registers each list as a variables container.
 */
using System.Collections.Generic;
using QuaveVel.Common;
using VelreNia.JDWP;
using DAT = QuaveVel.DebugAdapterProtocol.Types;

namespace QuaveVel.VsCodeDebuggerAdapter.Types
{
    /// <summary>
    /// The PL/SQL unit of a frame, read from its signature (L$Oracle/Kind/SCHEMA/NAME;)
    /// </summary>
    internal class DAFrameInfo
    {
        internal string Signature { get; }
        internal string SchemaName { get; }
        internal string ProgramName { get; }
        internal PLSQL_PROGRAM_TYPE ProgramType { get; }

        internal DAFrameInfo(string signature)
        {
            Signature = signature;
            // When the signature is empty or cannot be parsed, only Signature is set: ProgramType
            // keeps its default value and SchemaName and ProgramName stay null.
            if (!string.IsNullOrEmpty(signature) && JDWPUtils.GetProgramInfo(signature, out PLSQL_PROGRAM_TYPE type, out string schema, out string name))
            {
                ProgramType = type;
                SchemaName = schema;
                ProgramName = name;
            }
        }

        /// <summary>
        /// The ObjectType name of the unit (as the source URIs carry it)
        /// </summary>
        internal string GetObjectType()
        {
            // Any program type not listed gives null.
            switch (ProgramType)
            {
                case PLSQL_PROGRAM_TYPE.PLTYP_PROC: return ObjectType.Procedure.ToString();
                case PLSQL_PROGRAM_TYPE.PLTYP_FUNC: return ObjectType.Function.ToString();
                case PLSQL_PROGRAM_TYPE.PLTYP_PACK: return ObjectType.Package.ToString();
                case PLSQL_PROGRAM_TYPE.PLTYP_PACKBODY: return ObjectType.PackageBody.ToString();
                case PLSQL_PROGRAM_TYPE.PLTYP_TRIG: return ObjectType.Trigger.ToString();
                case PLSQL_PROGRAM_TYPE.PLTYP_TYPE: return ObjectType.Type.ToString();
                case PLSQL_PROGRAM_TYPE.PLTYP_TYPEBODY: return ObjectType.TypeBody.ToString();
                case PLSQL_PROGRAM_TYPE.PLTYP_BLK: return ObjectType.Block.ToString();
                default: return null;
            }
        }
    }

    /// <summary>
    /// A frame of the stopped PL/SQL thread, as shown to the client
    /// </summary>
    internal class DAStackFrame : DAReferencedObject
    {
        private readonly bool _linesStartAt1;

        internal JDWPStackFrame JDWPStackFrame { get; }
        internal DAFrameInfo FrameInfo { get; }

        internal DAStackFrame(JDWPStackFrame sf, bool linesStartAt1)
        {
            JDWPStackFrame = sf;
            _linesStartAt1 = linesStartAt1;
            // The result is not checked; a signature that cannot be read reaches DAFrameInfo as
            // is.
            sf.GetFrameSignature(out string signature);
            FrameInfo = new DAFrameInfo(signature);
        }

        /// <summary>
        /// Line of the frame in the client's numbering
        /// </summary>
        internal int Line
        {
            get
            {
                JDWPStackFrame.Location.GetLineNumber(out int line);
                return _linesStartAt1 ? line : line - 1;
            }
        }

        /// <summary>
        /// Built on first read and kept, so later changes to the frame's location or ReferenceID do
        /// not show.
        /// </summary>
        private DAT.StackFrame _stackFrame;

        /// <summary>
        /// The frame as the client sees it (one instance: the session may still adjust its source)
        /// </summary>
        internal DAT.StackFrame StackFrame
        {
            get
            {
                if (_stackFrame != null)
                {
                    return _stackFrame;
                }
                // Falls back to the unit signature when the frame string cannot be read or is
                // empty.
                if (!JDWPStackFrame.GetFrameString(out string name) || string.IsNullOrEmpty(name))
                {
                    name = FrameInfo.Signature;
                }
                // ReferenceID is read here once; if the frame is not yet in its container, the
                // cached id stays 0.
                return _stackFrame = new DAT.StackFrame()
                {
                    id = ReferenceID,
                    name = name,
                    line = Line,
                    column = _linesStartAt1 ? 1 : 0,
                    source = DASource.CreateProtocolSource(FrameInfo)
                };
            }
        }

        /// <summary>
        /// Variables visible at the frame's location, the parameters first
        /// </summary>
        internal bool GetVisibleVariables(out List<DAValue> parameters, out List<DAValue> locals)
        {
            parameters = new List<DAValue>();
            locals = new List<DAValue>();
            // Variables are taken at the frame's code index, so only those in scope at the stop
            // point are listed.
            if (!JDWPStackFrame.Location.GetMethod(out JDWPMethod method) ||
                !method.GetVariables(out List<JDWPLocalVariable> variables, JDWPStackFrame.Location.CodeIndex))
            {
                return false;
            }
            // Each variable becomes a lazy DAValue whose name and evaluate name are the variable
            // name; arguments go to parameters.
            foreach (JDWPLocalVariable variable in variables)
            {
                (variable.IsArgument ? parameters : locals).Add(new DAValue(variable.Name, variable.Name, this, variable));
            }
            return true;
        }

        internal DAT.Scope[] GetScopes(DAObjectReferenceContainer<DAVariablesContainer> variablesContainer)
        {
            if (!GetVisibleVariables(out List<DAValue> parameters, out List<DAValue> locals))
            {
                // If the method or its variables cannot be read, the frame has no scopes at all.
                return new DAT.Scope[0];
            }
            // Both scopes are returned even when empty, and each call registers two new
            // containers, so repeated calls give new references.
            return new DAT.Scope[]
            {
                new DAT.Scope()
                {
                    name = "Parameters",
                    presentationHint = "arguments",
                    namedVariables = parameters.Count,
                    variablesReference = variablesContainer.AddReferencedObject(new DAVariablesContainer(parameters, this))
                },
                new DAT.Scope()
                {
                    name = "Locals",
                    presentationHint = "locals",
                    namedVariables = locals.Count,
                    variablesReference = variablesContainer.AddReferencedObject(new DAVariablesContainer(locals, this))
                }
            };
        }
    }
}
