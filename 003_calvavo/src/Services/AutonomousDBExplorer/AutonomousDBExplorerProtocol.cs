using ZalraNia.Contract;
using System;

namespace ZalraNia.Services.AutonomousDBExplorer
{
    /// <summary>
    /// Autonoumous DB Wallet Pasword Request Parameter
    /// </summary>
    public class AutonomousDBWalletPswdRequestParameter
    {
        public string WindowUri { get; set; }
        public string DatabaseID { get; set; }
    }

    /// <summary>
    /// Autonomous DB Window URI and password details
    /// </summary>
    public class AutonomousDBWalletPswdResponse
    {
        public string WindowUri { get; set; }
        public string Pswd { get; set; }
        public string DatabaseID { get; set; }
    }

    /// <summary>
    /// Class to hold all constant string reference shared with client
    /// </summary>
    public class AutonomousDBWalletPswdRequest
    {
        /// <summary>
        /// The method name must match the string the client sends. The response echoes WindowUri
        /// and DatabaseID so the client can pair each reply with its request.
        /// </summary>
        public static readonly RequestStronglyTyped<AutonomousDBWalletPswdRequestParameter, AutonomousDBWalletPswdResponse> Type =
            RequestStronglyTyped<AutonomousDBWalletPswdRequestParameter, AutonomousDBWalletPswdResponse>.GetInstance("autonomousDB/getWalletPswd");
    }
}
