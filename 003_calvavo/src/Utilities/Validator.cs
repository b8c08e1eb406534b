using System;

namespace ZalraNia.Utilities
{
	/// <summary>
	/// A class with validation helper functions
	/// </summary>
	internal class Validator
	{
		/// <summary>
		/// Validate that a given parameter is not null, throws an exception with the given name otherwise
		/// </summary>
		internal static void IsParamNotNull(string parameterName, object valueToCheck)
            {
                  // Throws ArgumentNullException carrying the given parameter name when the value
                  // is null.
                  if (valueToCheck == null)
			{
				throw new ArgumentNullException(parameterName);
			}
		}

		/// <summary>
		/// Validate that a string is not null or empty, throws an exception with the given name
		/// </summary>
		internal static void IsStringNotNullOrEmpty(string parameterName, string valueToCheck)
		{
			// An empty string also throws ArgumentNullException rather than ArgumentException.
			if (string.IsNullOrEmpty(valueToCheck))
			{
				throw new ArgumentNullException(parameterName);
			}
		}
	}
}
