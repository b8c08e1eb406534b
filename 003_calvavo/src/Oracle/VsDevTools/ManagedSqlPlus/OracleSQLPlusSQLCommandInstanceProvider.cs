/*
 * Keeps prototype SQL commands by key, and lookups through this indexer return a new command built
 * from the stored one.
 */
using System.Collections.Generic;

namespace Oracle.VsDevTools.ManagedSqlPlus
{
	/// <summary>
	/// Description of OracleSQLPlusSQLCommandInstanceProvider.
	/// </summary>
	internal class OracleSQLPlusSQLCommandInstanceProvider:Dictionary<string, OracleSQLPlusSQLCommand>
	{
		internal OracleSQLPlusSQLCommand this[string key]
		{
			get
			{
				// A missing key yields null here instead of the KeyNotFoundException that the base
				// Dictionary indexer throws.
				OracleSQLPlusSQLCommand returnvalue = this.ContainsKey (key) ? base [key] : null;
				if (returnvalue == null)
					return null;
				// Each lookup builds a fresh instance with the copy constructor, so callers do not
				// get the stored prototype back.
				return (new OracleSQLPlusSQLCommand (returnvalue));
			}
		}
	}
}
