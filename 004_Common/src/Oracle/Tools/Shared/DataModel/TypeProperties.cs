/*
 * Pairs a TypeInfo with the two flags SizeType and PrecisionType, which the constructor sets
 * together.
 */
using System;

namespace Oracle.Tools.Shared.DataModel
{
    internal struct TypeProperties
    {
        internal bool SizeType;
        internal bool PrecisionType;
        internal TypeInfo Type;

        internal TypeProperties(bool psize, bool pPrecision, TypeInfo pTypeInfo)
        {
            SizeType = psize;
            PrecisionType = pPrecision;
            Type = pTypeInfo;
        }
    }
}
