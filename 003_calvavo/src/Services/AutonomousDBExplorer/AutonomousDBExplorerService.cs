/*
 * Generates a random ten-character wallet password and returns it for the
 * autonomousDB/getWalletPswd request. Initialize registers GetWalletPswdRequestProcessorAsync,
 * which validates its parameters, logs, starts a background task and returns null at once. The
 * background task calls GenerateWalletPassword and sends the password through the request context,
 * echoing the WindowUri and DatabaseID it received, so the reply travels through the context
 * rather than the handler's return value.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Threading.Tasks;
using ZalraNia.Contract;
using ZalraNia.Infrastructure;
using ZalraNia.Utilities;
using System.Runtime.InteropServices;


namespace ZalraNia.Services.AutonomousDBExplorer
{
    /// <summary>
    /// Provider to genertae a random password for All wallet zip files
    /// </summary>
    public class ADBGenerateWalletPswd
    {
        /// <summary>
        /// Password generation algorithm to create password with atleast one lowercase, one uppercase and one number character
        /// </summary>
        /// <returns></returns>
        public static unsafe string GenerateWalletPassword()
        {
            string plainText = string.Empty;
            string password = string.Empty;
            SecureString rndPassword = new SecureString();
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            // Ten random bytes, one per password character, each reduced by a modulus below to
            // choose that character.
            byte[] randomBytes = new byte[10];
            rng.GetBytes(randomBytes);
            // With 25 the letter offsets run from 0 to 24, so letters fall between A and Y or
            // between a and y; byte 203 gives 203 % 25 = 3, which becomes 'D' or 'd'.
            int NoOfCharAllowed = 25;

            // 2 chars for uppercase 6 chars for lowercase and 2 numbers
            int index;
            // Characters 0 and 1 are uppercase, 2 to 7 lowercase and 8 and 9 digits; the loops
            // share one index so each continues where the last stopped, and byte 57 in a digit
            // slot gives 57 % 10 = 7, the character '7'.
            for (index = 0; index < 2; index++)
            {
                rndPassword.AppendChar(Convert.ToChar((int)'A' + randomBytes[index] % NoOfCharAllowed));
            }

            for (; index < 8; index++)
            {
                rndPassword.AppendChar(Convert.ToChar((int)'a' + randomBytes[index] % NoOfCharAllowed));
            }

            for (; index < 10; index++)
            {
                rndPassword.AppendChar(Convert.ToChar((int)'0' + randomBytes[index] % 10));
            }

            int length = 0;

            // Code reference - https://docs.microsoft.com/en-us/dotnet/api/system.security.securestring.length?redirectedfrom=MSDN&view=net-6.0#remarks
            if (rndPassword != null && (length = rndPassword.Length) > 0)
            {
                // A string of the same length filled with '*' becomes the target that the fixed
                // block overwrites in place.
                plainText = new string('*', length);
                IntPtr ptr = IntPtr.Zero;
                try
                {
                    ptr = Marshal.SecureStringToGlobalAllocUnicode(rndPassword);
                    char* ptrPlainText = (char*)ptr.ToPointer();
                    fixed (char* arrayPtr = plainText)
                    {
                        try
                        {
                            for (index = 0; index < length; index++)
                            {
                                arrayPtr[index] = ptrPlainText[index];
                            }

                            // Takes a separate copy before the finally block masks plainText, so
                            // the returned password keeps its characters.
                            password = new string(plainText.ToCharArray());
                        }
                        finally
                        {
                            // Masks both the unmanaged buffer and plainText with '*' whether or
                            // not the copy succeeded.
                            for (index = 0; index < length; index++)
                            {
                                *(arrayPtr + index) = *(ptrPlainText + index) = '*';
                            }
                        }
                    }
                }
                finally
                {
                    Marshal.ZeroFreeGlobalAllocUnicode(ptr);
                }
            }

            return password;
        }
    }

    /// <summary>
    /// ADBExplorer Request Handler
    /// </summary>
    internal class AutonomousDBExplorerService : IHostedService
    {
        public ICommunicationManager HostingProviderService { get; private set; }
        public override void Initialize(ICommunicationManager hostingProvider)
        {
            HostingProviderService = hostingProvider;
            hostingProvider.AddRequestHandler(AutonomousDBWalletPswdRequest.Type, GetWalletPswdRequestProcessorAsync, isParallelProcessingSupported: true);
        }

        private async Task<AutonomousDBWalletPswdResponse> GetWalletPswdRequestProcessorAsync(IContext<AutonomousDBWalletPswdResponse> context, AutonomousDBWalletPswdRequestParameter reqParams)
        {
            try
            {
                Validator.IsParamNotNull(nameof(reqParams), reqParams);
                Validator.IsParamNotNull(nameof(context), context);
                Logger.Log("called GetWalletPswdRequestProcessorAsync, OwnerUri-" + reqParams.WindowUri);
                // Not awaited: the password is produced and sent on a background task, while an
                // exception raised before this point is logged and sent to the client as an error.
                StartGetWalletPswdRequestProcessorAsync(context, reqParams);
            }
            catch (Exception ex)
            {
                Logger.Log(ex, nameof(GetWalletPswdRequestProcessorAsync));
                await context.SendExceptionAsync(ex);
            }

            return null;
        }

        private void StartGetWalletPswdRequestProcessorAsync(IContext<AutonomousDBWalletPswdResponse> context, AutonomousDBWalletPswdRequestParameter reqParams)
        {
            // The task is passed to ContinueWithOnFaulted instead of being awaited, so a failure
            // inside it never reaches the caller's catch block.
            ExtensionMethodForTasks.ContinueWithOnFaulted(
                Task.Run(async () =>
                {
                    string pswd = ADBGenerateWalletPswd.GenerateWalletPassword();

                    await context.SendResultAsync(new AutonomousDBWalletPswdResponse { WindowUri = reqParams.WindowUri, Pswd=pswd, DatabaseID = reqParams.DatabaseID });
                })
            );
        }
    }
}
