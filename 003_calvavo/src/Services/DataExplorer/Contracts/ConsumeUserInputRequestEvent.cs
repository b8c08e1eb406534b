/*
 * Carries the messages for interactive bind-variable input during script runs: the service raises
 * UserInputRequiredEvent with a UserInputParams payload, and the client answers through
 * ConsumeUserInputRequest with the same payload type and receives a ConsumeUserInputResponse. Each
 * InputVariable is built from a BindVariable, turning its value into display text, and carries a
 * QueryResultId when the variable is a cursor or result set. CancelScript on the returned params
 * lets the client ask to stop the run instead of giving values.
 */
using Oracle.Management.Omo;
using Oracle.Tools.Shared.Stackparser;
using ZalraNia.Contract;
using System;
using System.Collections.Generic;

namespace ZalraNia.Services.DataExplorer.Contracts
{
    public class UserInputParams
    {
        /// <summary>
        /// The list is created up front so that a default-constructed instance never starts with a
        /// null inputVariables.
        /// </summary>
        public UserInputParams()
        {
            inputVariables = new List<InputVariable>();
        }
        public string OwnerUri { get; set; }
        public string QueryId { get; set; }
        public string ExecutionId { get; set; }
        public List<InputVariable> inputVariables { get; set; }
        /// <summary>
        /// Internal setter: only code in this assembly can assign QueryString.
        /// </summary>
        public string QueryString { get; internal set; }
        public Oracle.VsDevTools.ManagedSqlPlus.OperationName OperationName { get; set; }
        public bool CancelScript { get; set; }
    }

    public class InputVariable
    {
        public InputVariable()
        {

        }
        /// <summary>
        /// Turns a BindVariable into its display form. DataType comes from CommonUtils.GetDataType,
        /// and PLSQLDataType falls back to PLSQLNONE when that text is null or empty.
        /// </summary>
        public InputVariable(BindVariable bindVariable)
        {

            Name = bindVariable.Name;
            Direction = bindVariable.Direction;
            DataType = Oracle.Management.Omo.CommonUtils.GetDataType(bindVariable.DataType);
            PLSQLDataType = string.IsNullOrEmpty(DataType) ? PLSQLType.PLSQLNONE : UtilsBase.GetPLSQLType(DataType);
            HasDefault = bindVariable.HasDefault;
            // Cursor-like variables show placeholder text rather than their contents; the bound
            // value must be a string id here because it is cast directly.
            if (PLSQLDataType == PLSQLType.PLSQLREFCURSOR || PLSQLDataType == PLSQLType.PLSQLRESULTSET)
            {
                Value = "<Click here for details...>";
                if (bindVariable.Value != null && !(bindVariable.Value is DBNull))
                {
                    QueryResultId = (string)bindVariable.Value;
                }
            }
            else if (bindVariable.Value == null || bindVariable.Value is DBNull)
            {
                Value = "<NULL>";
            }
            else
            {
                var strValue = Convert.ToString(bindVariable.Value);
                // Long values are cut to keep the payload small: a 5000-character value becomes
                // its first 4000 characters plus " ..." (4004 in all), while a value of exactly
                // 4000 stays whole.
                if(strValue.Length > 4000)
                {
                    strValue = strValue.Substring(0, 4000) + " ...";
                }
                Value = strValue;
            }
            UseDefaultValueForBinding = bindVariable.UseDefaultValueForBinding;
            UseNullValueForBinding = bindVariable.UseNullValueForBinding;
            IsImplicitRefCursor = bindVariable.IsImplicitRefCursor;
        }
        public string Name { get; set; }
        public string Direction { get; set; }
        public string DataType { get; set; }
        public PLSQLType PLSQLDataType { get; set; }
        public object Value { get; set; }
        public string QueryResultId { get; set; }
        public bool HasDefault { get; set; }
        public bool UseDefaultValueForBinding { get; set; }
        public bool UseNullValueForBinding { get; set; }
        public bool IsImplicitRefCursor { get; set; }
        public string PromptText { get; internal set; }
        public bool Mandatory { get; internal set; }
        public bool IsPassword { get; internal set; }
    }
    /// <summary>
    /// Event name shared with the client; changing the string breaks the pairing.
    /// </summary>
    public class UserInputRequiredEvent
    { 
        public static readonly EventStronglyTyped<UserInputParams> Event =
            EventStronglyTyped<UserInputParams>.GetInstance("script/userinputRequired");
    }
    /// <summary>
    /// Reuses UserInputParams as the request body, so the client returns the variables it was sent,
    /// with values filled in.
    /// </summary>
    public class ConsumeUserInputRequest
    {
        public static readonly RequestStronglyTyped<UserInputParams, ConsumeUserInputResponse> Type =
            RequestStronglyTyped<UserInputParams, ConsumeUserInputResponse>.GetInstance("script/consumeUserInput");
    }

    public class ConsumeUserInputResponse
    {
        public ConsumeUserInputResponseMessageType MessageType { get; set; }

        public string Message { get; set; }

    }
}
