using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using ZalraNia.Contract;

namespace ZalraNia.Infrastructure
{
    /// <summary>
    /// Houses the request received by the Communications manager for processing, and publish a subsequent response.
    /// This is then housed by the publishers to publish the response back via the contempt; which would be eventually
    /// made available to the consumer.
    /// 
    /// Typically this instance also houses the information on whether the SendStreamingAsync triggered against the request
    /// of SendStreamingContinueAsync.
    /// </summary>
    public class Context : IContext 
    {

        private ICommunicator communicator;
        /// <summary>
        /// Method used to indicate the object wrapping the request object.
        /// </summary>
        /// <param name="communicator"></param>
        public Context(ICommunicator communicator)
        {
            Communicator = communicator;
        }

        /// <summary>
        /// Stores the request object that was being publised to the channel.
        /// </summary>
        public Message Request { get; set; }

        /// <summary>
        /// This is present on the Context, but not on the
        /// The client side, However, this is a standard CancellationToken and hence this has
        /// to be supported by MS Visual. It is not used on all levels though.
        /// </summary>
        public CancellationToken CancellationToken {get;set;}

        /// <summary>
        /// Stores the communicator that would provide the means to send back the response 
        /// to the client.
        /// </summary>
        protected ICommunicator Communicator
        {
            get { return communicator; }
            set { communicator = value; }
        }      

        public async Task SendExceptionAsync(Exception ex)
        {
            // When no request is attached, the method and id fall back to empty strings so the
            // error is still sent.
            string requestId = Request == null ? "" : Request.Id;
            string request = Request == null ? "" : Request.Method;
            // The exception's HResult becomes the error code sent to the client.
            await Communicator.SendErrorResponseToChannelAsync(request,requestId, new Error(){Message=ex.Message,Code = ex.HResult});
        }
    }

    
    /// <summary>
    /// This is the typed variant handed to request handlers, and TResult matches the request's
    /// result type.
    /// </summary>
    public class Context<TResult> : Context,IContext<TResult> 
    {
        /// <summary>
        /// Method used to indicate the object wrapping the request object.
        /// </summary>
        /// <param name="communicator"></param>
        public Context(ICommunicator communicator):base(communicator)           
        {            
        }


        /// <summary>
        /// Sends the final response back to the channel.
        /// </summary>
        /// <param name="result">The result that needs to be sent back to the subscribed event.</param>
        /// <returns></returns>
        public async Task SendResultAsync(TResult result)
        {
            // Request must be set before this call; unlike SendExceptionAsync, there is no
            // fallback when it is null.
            await Communicator.SendResponseToChannelAsync(result, Request.Method,Request.Id.ToString());
        }        
    }
}
