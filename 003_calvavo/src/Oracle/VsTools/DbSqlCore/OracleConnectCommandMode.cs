namespace Oracle.VsTools.DbSqlCore
{
    /// <summary>
    /// How a CONNECT command names its logon: user/password, proxy user[target], / (external), or nothing given.
    /// </summary>
    internal enum OracleConnectCommandMode
    {
        /// <summary>
        /// First member is zero, so a default-initialized mode means no logon was given.
        /// </summary>
        None,
        LogOn,
        Proxy,
        SLASH
    }
}
