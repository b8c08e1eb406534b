/*
 * Abstract base for SQL*Plus command handlers that wrap an OracleSQLPlusISQLCommand and a session.
 * The wrapped command is stored by SetInternalCommand and passed to OracleSQLPlusHelper around
 * execution, so it should be set before PreExecute or PostExecute run.
 */
using System;

namespace Oracle.VsDevTools.ManagedSqlPlus
{
	internal abstract class OracleSQLPlusISQLPlusCommand
	{
        #region Fields

        /// <summary>
        /// Only derived classes can assign this delegate, through the protected setter of
        /// GetNextCommandStartIndex.
        /// </summary>
        private Func<int> m_GetNextCommandStartIndex;
        private bool m_IgnoreCommand;
        /// <summary>
        /// Stays null until SetInternalCommand is called, and GetCommand returns whatever is stored
        /// here.
        /// </summary>
        private OracleSQLPlusISQLCommand sqlCommand;

        #endregion

        #region Constructors

        public OracleSQLPlusISQLPlusCommand()
		{
            m_IgnoreCommand = false;
        }

        #endregion

        #region Methods

        public OracleSQLPlusISQLCommand GetCommand()
		{
			return sqlCommand;
		}

		public abstract OracleSQLPlusIResultContainer Execute(OracleSQLPlusISQLCommand iSQLCommand,
			OracleSQLPlusSession sQLPLUSSession);
		#endregion

		#region Properties

		public Func<int> GetNextCommandStartIndex
        {
            get
            {
                return m_GetNextCommandStartIndex;
            }
            protected set
            {
                m_GetNextCommandStartIndex = value;
            }
        }

        public bool IgnoreCommand
        {
            get
            {
                return m_IgnoreCommand;
            }
            set
            {
                m_IgnoreCommand = value;
            }
        }

        #endregion

        internal void SetInternalCommand(OracleSQLPlusISQLCommand command)
		{
			this.sqlCommand = command;
		}

		internal void SetSessionProperty(OracleSQLPlusSession session)
		{
			Session = session;
		}

		/// <summary>
		/// The base returns an empty pattern, and derived commands override it to supply their
		/// keyword regex.
		/// </summary>
		internal virtual string GetKeywordRegex()
		{
			return string.Empty;
		}

		public OracleSQLPlusSession Session { get; set; }

		
		/// <summary>
		/// Uses the session argument rather than the Session property, together with the stored
		/// command.
		/// </summary>
		internal virtual void PreExecute(OracleSQLPlusSession session)
		{
			OracleSQLPlusHelper.PreExecute(session, sqlCommand);
		}

		internal virtual void PostExecute(OracleSQLPlusSession session, OracleSQLPlusIResultContainer resultContainer)
		{
			OracleSQLPlusHelper.PostExecute(session, sqlCommand, resultContainer);
		}
	}
}
