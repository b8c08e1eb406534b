// The Oracle library areas the language service files import; none of their types is used.
namespace Oracle.VsDevTools.OpsBase { }
namespace OracleInternal.Config { }
namespace OracleInternal.IntelliSense { }
namespace OracleInternal.ParserUtility { }
namespace OracleInternal.ServiceProvider { }
