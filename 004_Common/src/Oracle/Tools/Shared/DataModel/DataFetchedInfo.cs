namespace Oracle.Tools.Shared.DataModel
{
    /// <summary>
    /// class that will hold what kind of data is fetched from database
    /// Initially it has only one one set so that each time the control renders
    /// it will refetch data from database. Once the window shows and set the 
    /// flags defining this to false that section wont get fetched.
    /// It is upto the singleton control to intellegently fetch data from
    /// server.
    /// </summary>
    internal class DataFetchedInfo
    {
        /// <summary>
        /// All flags start false, meaning nothing has been loaded yet. A true flag marks that
        /// section as already fetched, so it can be skipped.
        /// </summary>
        private bool m_bObjectsFetched = false;
        private bool m_bObjectNamesFetched = false;
        private bool m_bDependenciesFetched = false;
        private bool m_bDebugFlagsFetched = false;
        internal bool Objects
        {
            get
            {
                return m_bObjectsFetched;
            }
            set
            {
                m_bObjectsFetched = value;
            }
        }
        internal bool ObjectNames
        {
            get
            {
                return m_bObjectNamesFetched;
            }
            set
            {
                m_bObjectNamesFetched = value;
            }
        }
        internal bool Dependencies
        {
            get
            {
                return m_bDependenciesFetched;
            }
            set
            {
                m_bDependenciesFetched = value;
            }
        }
        internal bool DebugFlags
        {
            get
            {
                return m_bDebugFlagsFetched;
            }
            set
            {
                m_bDebugFlagsFetched = value;
            }
        }
        /// <summary>
        /// Returns the flag for the requested section. A DataToFetch value not listed below reports
        /// false and is treated as not fetched.
        /// </summary>
        internal bool IsFetched(DataToFetch dataToFetch)
        {
            bool bFetched = false;
            switch (dataToFetch)
            {
                case DataToFetch.Objects:
                    {
                        bFetched = m_bObjectsFetched;
                        break;
                    }
                case DataToFetch.ObjectNames:
                    {
                        bFetched = m_bObjectNamesFetched;
                        break;
                    }
                case DataToFetch.Dependencies:
                    {
                        bFetched = m_bDependenciesFetched;
                        break;
                    }
                case DataToFetch.DebugFlags:
                    {
                        bFetched = m_bDebugFlagsFetched;
                        break;
                    }
            }
            return bFetched;
        }
    }
}
