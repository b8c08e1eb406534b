using System;
using System.Globalization;
using System.Resources;
using System.Reflection;

namespace QuaveVel.Common
{
    /// <summary>
    /// OracleDebuggerResourceManager is a singleton class that returns the string resource based on the string id enum.
    /// </summary>
    public class QuaveVelResourceManager: IDisposable
    {
        #region private memebers

        /// <summary>
        /// Must match the manifest name of the string resources embedded in this assembly.
        /// </summary>
        private const string s_cStringResourceName = "QuaveVel.Common.Resources.ResourceStrings";
        /// <summary>
        /// Resource keys are this prefix plus the enum member name, so member Foo maps to key
        /// StrFoo.
        /// </summary>
        private const string s_cPrefixString = "Str";
        private static QuaveVelResourceManager s_vSdkResourceManager;

        private ResourceManager m_vStrResourceManager;
        private CultureInfo m_vUICulture;

        #endregion

        #region static constructor

        /// <summary>
        /// OracleDebuggerResourceManager static constructor that creates the singleton instance of the resource manager.
        /// </summary>
        static QuaveVelResourceManager()
        {
            // Runs once before first use, so every static method reads the same single instance.
            s_vSdkResourceManager = new QuaveVelResourceManager();
        }

        #endregion

        #region constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        private QuaveVelResourceManager()
        {
            // The installed UI culture is captured once here and reused for every
            // culture-independent lookup.
            m_vUICulture = CultureInfo.InstalledUICulture;
            m_vStrResourceManager = new ResourceManager(s_cStringResourceName, typeof(QuaveVelResourceManager).Assembly);
        }

        #endregion

        #region public methods

        /// <summary>
        /// Public language independent method to return the string resource based on the string id enum.
        /// </summary>
        /// <param name="id">String id enum</param>
        /// <returns>String resouce not found, return the id.</returns>
        public static string GetString(QuaveVelStringIds id)
        {
            // The enum member name, not its numeric value, forms the key, so renaming a member
            // requires renaming its resource too.
            return GetResourceString(s_cPrefixString + id.ToString());
        }

        /// <summary>
        /// Public language dependent method to return the string resource based on the string id enum.
        /// </summary>
        /// <param name="id">String id enum.</param>
        /// <param name="culture">User specified cultrure.</param>
        /// <returns>String resource.</returns>
        public static string GetString(QuaveVelStringIds id, CultureInfo culture)
        {
            return GetResourceString(s_cPrefixString + id.ToString(), culture);
        }

        /// <summary>
        /// Public language independent method to return the string resource based on the string.
        /// </summary>
        /// <param name="resStr">String id String.</param>
        /// <returns>the corresponding string resource or id if not found.</returns>
        public static string GetResourceString(string resStr)
        {
            // Sets the calling thread's CurrentUICulture to the captured culture, which also
            // affects later culture-sensitive work on that thread.
            if (System.Threading.Thread.CurrentThread.CurrentUICulture != s_vSdkResourceManager.m_vUICulture)
            {
                //Reset UICulture back to what it was during the creation time of OraDebuggeResourceManager.
                //This denotes language-specific resources for the current thread should be used using the main application's user interface culture.
                System.Threading.Thread.CurrentThread.CurrentUICulture = s_vSdkResourceManager.m_vUICulture;
            }
            // A missing key yields the key itself rather than null.
            return s_vSdkResourceManager.m_vStrResourceManager.GetString(resStr) ?? resStr;
        }

        /// <summary>
        /// String resource dependent on message id string.
        /// </summary>
        /// <param name="resStr">String id string.</param>
        /// <param name="culture">User specified cultrure.</param>
        /// <returns>string resource corresponding to the string id or the same string id if resource not found</returns>
        public static string GetResourceString(string resStr, CultureInfo culture)
        {
            // Uses the given culture directly and leaves the thread's UI culture unchanged; a null
            // culture falls back to the thread's current UI culture.
            return s_vSdkResourceManager.m_vStrResourceManager.GetString(resStr, culture) ?? resStr;
        }
        #endregion

        #region IDisposable Support
        bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Call only at shutdown: this clears the shared static instance that every GetString and
        /// GetResourceString call reads.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (s_vSdkResourceManager.m_vStrResourceManager != null)
                    {
                        s_vSdkResourceManager.m_vStrResourceManager.ReleaseAllResources();
                        s_vSdkResourceManager.m_vStrResourceManager = null;
                        s_vSdkResourceManager.m_vUICulture = null;
                    }
                    s_vSdkResourceManager = null;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion
    }
}
