using System;
namespace Oracle.Tools.Shared.DataModel
{
    /// <summary>
    /// Class used to specify restrictions for qualifying database objects
    /// </summary>
    public class OracleDDEXRestriction
    {
        /// <summary>
        /// Type of restriction - based on OracleDDEXRestrictionType
        /// >0 BasedOnSchema - string with schemaname
        /// >1 BasedOnObjectType - SelectedNodeInformation
        /// >2 BasedOnObjectTypes - SelectedNodeInformation[] with lists of objects
        /// >3 BasedOnSchemaAndObjectType - SelectedNodeInformation
        /// >4 BasedOnSchemaAndObjectTypes - SelectedNodeInformation[] with lists of objects
        /// >5 Custom - not supported yet
        /// </summary>
        public OracleDDEXRestrictionType m_vRestrictionType;
        /// <summary>
        /// restriction according to restriction type. Not null value
        /// >0 BasedOnSchema - string with schemaname
        /// >1 BasedOnObjectType - OracleDDEXObjectsType
        /// >2 BasedOnObjectTypes - OracleDDEXObjectsType[] with lists of objects
        /// >3 BasedOnSchemaAndObjectType - string[] contains schemaname and objecttype
        /// >4 BasedOnSchemaAndObjectTypes - string[] contains schemaname and OracleDDEXObjectsType[]
        /// >5 Custom - not supported yet
        /// </summary>
        public object m_vRestriction;

        /// <summary>
        /// The restriction is stored as given and read through ToString. Null or empty text makes
        /// GetObjects skip it. The fields stay public, so later changes are seen by listing calls.
        /// </summary>
        public OracleDDEXRestriction(OracleDDEXRestrictionType type, object restriction)
        {
            m_vRestrictionType = type;
            m_vRestriction = restriction;
        }
    }
}
