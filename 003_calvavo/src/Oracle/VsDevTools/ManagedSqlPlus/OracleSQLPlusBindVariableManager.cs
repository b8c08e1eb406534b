using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ZalraNia.Infrastructure;
using ZalraNia.Services.DataExplorer.Contracts;

namespace Oracle.VsDevTools.ManagedSqlPlus
{
  /// <summary>
  ///   Manages the bind variables in SQL*Plus. It has methods to define, and retrieve the bind variables.
  /// </summary>
  internal class OracleSQLPlusBindVariableManager
  {
    #region Fields

    /// <summary>
    /// Keys are always the upper-invariant form of the name, so lookups ignore case: "x" and "X"
    /// are one variable. Every lookup calls ToUpperInvariant on the name, so a null name throws.
    /// </summary>
    private Dictionary<string, OracleSQLPlusBindVariable> m_BindVariables =
        new Dictionary<string, OracleSQLPlusBindVariable>();

    /// <summary>
    /// Values bound for the current command only. A defined bind variable with the same name takes
    /// precedence in SetVariableValue(string, object).
    /// </summary>
    private Dictionary<string, OracleSQLPlusBindVariable> m_tempVariables =
        new Dictionary<string, OracleSQLPlusBindVariable>();

    /// <summary>
    /// Last user input per upper-cased name, used to pre-fill later prompts.
    /// </summary>
    private Dictionary<string, InputVariable> m_tempVariablesCache = new Dictionary<string, InputVariable>();

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Initializes the Service Wrapper field of this class  
    /// </summary>
    /// <param name="service">RemoteToolsDeveloper Wrapper Object</param>
    public OracleSQLPlusBindVariableManager(OracleSQLPlusUIServiceWrapper service)
    {
      this.UIService = service;
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    ///   Wrapper to perform UI operations in visual studio.
    /// </summary>
    public OracleSQLPlusUIServiceWrapper UIService { get; private set; }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Method to get the Bind Variable for Dictionary list
    /// </summary>
    /// <param name="variableName">variableName</param>
    /// <returns>OracleSQLPlusBindVariable</returns>
    internal OracleSQLPlusBindVariable GetVariable(string variableName)
    {
      if (IsVariableDefined(variableName))
      {
        return this.m_BindVariables[variableName.ToUpperInvariant()];
      }
      return null;
    }

    /// <summary>
    /// Method to get the Temp Bind Variable for Dictionary list
    /// </summary>
    /// <param name="variableName">variableName</param>
    /// <returns>OracleSQLPlusBindVariable</returns>
    internal OracleSQLPlusBindVariable GetTempVariable(string variableName)
    {
      if (IsTempVariableDefined(variableName))
      {
        return this.m_tempVariables[variableName.ToUpperInvariant()];
      }
      return null;
    }

    /// <summary>
    /// Method to get the all the Bind Variables  
    /// </summary>
    /// <returns>OracleSQLPlusBindVariable Collection</returns>
    internal IEnumerable<OracleSQLPlusBindVariable> GetVariables()
    {
      // This is the dictionary's live value view. It reflects later changes, and enumerating it
      // while variables are added or removed throws.
      return this.m_BindVariables.Values;
    }

    /// <summary>
    /// Method to check if the BindVariable is defined 
    /// </summary>
    /// <param name="name">BindVariable Name</param>
    /// <returns>Status (True or False)</returns>
    internal bool IsVariableDefined(string name)
    {
      bool isDefined = false;
      if (this.m_BindVariables.ContainsKey(name.ToUpperInvariant()))
      {
        isDefined = true;
      }
      return isDefined;
    }

    /// <summary>
    /// Method to check if the <Temp> BindVariable is defined 
    /// </summary>
    /// <param name="name">BindVariable Name</param>
    /// <returns>Status (True or False)</returns>
    internal bool IsTempVariableDefined(string name)
    {
      bool isDefined = false;
      if (this.m_tempVariables.ContainsKey(name.ToUpperInvariant()))
      {
        isDefined = true;
      }
      return isDefined;
    }

    /// <summary>
    /// Method to set the BindVariable Values
    /// </summary>
    /// <param name="variable">BindVariable</param>
    internal void SetVariableValue(OracleSQLPlusBindVariable variable)
    {
      // A defined variable replaces any temp variable of the same name, which is disposed and
      // removed.
      if (IsVariableDefined(variable.Name))
      {
        this.m_BindVariables[variable.Name.ToUpperInvariant()] = variable;
      }
      else
      {
        this.m_BindVariables.Add(variable.Name.ToUpperInvariant(), variable);
      }
      // We can add a temp variable with the same name 
      this.RemoveTempVariable(variable.Name);
    }

    /// <summary>
    /// Method to set the Temp BindVariable Values
    /// </summary>
    /// <param name="variable">BindVariable</param>
    internal void SetTempVariableValue(OracleSQLPlusBindVariable variable)
    {
      if (IsTempVariableDefined(variable.Name))
      {
        this.m_tempVariables[variable.Name.ToUpperInvariant()] = variable;
      }
      else
      {
        this.m_tempVariables.Add(variable.Name.ToUpperInvariant(), variable);
      }
    }

    /// <summary>
    /// Method to set the Value of a Variable by using it's name
    /// </summary>
    /// <param name="variableName">BindVariable Name</param>
    /// <param name="variableValue">BindVariable Value</param>
    internal void SetVariableValue(string variableName, object variableValue)
    {
      // Defined variables are checked before temp ones. A name found in neither is ignored without
      // error.
      OracleSQLPlusBindVariable variable = this.GetVariable(variableName);
      if (variable != null)
      {
        variable.Value = variableValue;
        // Remove temp variable
        this.RemoveTempVariable(variableName);
      }
      else
      {
        // Temp variables are only updated here and never promoted to defined variables.
        variable = this.GetTempVariable(variableName);
        if (variable != null)
        {
          variable.Value = variableValue;
        }
      }
    }

    /// <summary>
    /// Method to remove the bind variable from bind variable list.
    /// </summary>
    /// <param name="variableName">Name of the bind variable to remove.</param>
    internal void RemoveVariable(string variableName)
    {
      if (this.IsVariableDefined(variableName))
      {
        OracleSQLPlusBindVariable variable;
        this.m_BindVariables.TryGetValue(variableName.ToUpperInvariant(), out variable);
        // Dispose runs before Remove, so the instance must not be used after this call.
        variable.Dispose();
        this.m_BindVariables.Remove(variableName.ToUpperInvariant());
      }
    }

    /// <summary>
    /// Method to remove the Temp bind variable from bind variable list.
    /// </summary>
    /// <param name="variableName">Name of the bind variable to remove.</param>
    internal void RemoveTempVariable(string variableName)
    {
      if (this.IsTempVariableDefined(variableName))
      {
        OracleSQLPlusBindVariable variable;
        this.m_tempVariables.TryGetValue(variableName.ToUpperInvariant(), out variable);
        variable.Dispose();
        this.m_tempVariables.Remove(variableName.ToUpperInvariant());
      }
    }

    /// <summary>
    /// Clear temporary bind variables.
    /// </summary>
    internal void ClearTempVariables()
    {
      this.m_tempVariables.Clear();
    }

    /// <summary>
    ///   Parses the sql statement, identifies the variables and return the substituted sql statement using these
    ///   variables.
    /// </summary>
    /// <param name="command">SQL*Plus Command</param>
    /// <param name="session">SQL*Plus Session</param>
    internal void Substitute(OracleSQLPlusISQLCommand command, OracleSQLPlusSession session)
    {
      Logger.Log("Substitute bind variables - Start.");
      try
      {
        // Substitute the variable values
        List<InputVariable> inputVariables = new List<InputVariable>();
        foreach (BindVar bind in command.Binds)
        {
          string name = bind.VarName;
          // A name defined in either dictionary is used as is; only names found in neither are
          // prompted for or bound as null. If a prompted name is listed twice it is added to the
          // prompt list twice, because nothing is stored until the prompt returns.
          if (!IsVariableDefined(name) && !IsTempVariableDefined(name))
          {
            // Bind variable not found.
            if (bind.PromptForVal)
            {
              InputVariable inputVariable = new InputVariable();
              inputVariable.Name = name;
              // Defaults to VARCHAR2 unless a cached answer supplies the type.
              inputVariable.DataType = "VARCHAR2";
              //Check the Temp var cache to see if the user has already entered
              //the value for this variable
              if (m_tempVariablesCache.ContainsKey(name.ToUpperInvariant()))
              {
                // Values the user entered earlier pre-fill the prompt. Cache entries survive
                // ClearTempVariables and are only overwritten by a later prompt, never removed
                // here.
                InputVariable tempInputVariable = m_tempVariablesCache[name.ToUpperInvariant()];
                if (tempInputVariable != null)
                {
                  inputVariable.DataType = tempInputVariable.DataType;
                  inputVariable.Value = tempInputVariable.Value;
                }
              }

              inputVariables.Add(inputVariable);
            }
            else
            {
              // Binds that may not prompt still get a temp variable holding DBNull, so the next
              // bind with the same name is found and skipped.
              OracleSQLPlusBindVariable var = new OracleSQLPlusBindVariable(session, name, "STRING", command);
              var.Value = DBNull.Value;
              SetTempVariableValue(var);
            }
          }
        }
        // The prompt is only shown when at least one undefined bind may prompt.
        if (inputVariables.Count > 0)
        {
          Logger.Log("There are undefined variables. Prompt for their values.");
          // Now ask the user to bind the undefined variables.
          OracleSQLPlusBindVariablesUserInputEventArg args = new OracleSQLPlusBindVariablesUserInputEventArg();
          args.Command = command;
          args.Variables = inputVariables;
          object returnObject =
              this.UIService.DoOperation<object, OracleSQLPlusBindVariablesUserInputEventArg>(OracleSQLPlusOperationNames.PopulateBindVariables,
              args,
              true);
          Logger.Log("Prompt for undefined variables returned.");
          if (returnObject != null)
          {
            // Only a List<InputVariable> is applied; any other non-null return is ignored and no
            // temp variables are created.
            List<InputVariable> result = returnObject as List<InputVariable>;
            if (result != null)
            {
              Logger.Log("Updating bind variable values.");
              // Store the prompted data in a temp storage.
              // Once the variables are substituted they should be cleared.
              foreach (InputVariable var in result)
              {
                OracleSQLPlusBindVariable v = new OracleSQLPlusBindVariable(session, var.Name, "STRING", command);
                // UseNullValueForBinding takes precedence over whatever Value the user typed.
                if (var.UseNullValueForBinding)
                {
                  v.Value = DBNull.Value;
                }
                else
                {
                  v.Value = var.Value;
                }

                SetTempVariableValue(v);

                // Also cache this data value so that we can refresh the values when we need to get the user input.
                m_tempVariablesCache[var.Name.ToUpperInvariant()] = var;
              }
            }
          }
        }
        //Don't clear Temp Variables here - they should only be cleared after the command is executed
      }
      catch (Exception ex)
      {
        // Failures are logged and swallowed, so temp variables stored before the exception stay
        // defined and the caller is not told.
        Logger.Log("Error on binding variables");
        Logger.Log(ex);
      }
      Logger.Log("Substitute bind variables - End.");
    }
    #endregion Methods
  }

  class BindVar
  {
    internal string VarName;
    internal bool PromptForVal;
  }

}
