/*
 * Converts between Message objects and JSON-RPC 2.0 text and turns payloads into JTokens.
 * Serialize writes a "jsonrpc" header plus the fields that suit the message type. Deserialize
 * classifies incoming text by which fields are present: id, result, error and method. One
 * camelCase contract resolver, shared through Settings, serves both whole-message serialization
 * and payload conversion in ToJToken.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Linq;
using ZalraNia.Contract;

namespace ZalraNia.Infrastructure
{
    internal class JSONSerializerDeserializer : ISerializer
    {
        /// <summary>
        /// Customized serializer used to serialize
        /// </summary>
        private readonly JsonSerializer _customizedSerializer;

        /// <summary>
        /// Serializer settings
        /// </summary>
        public JsonSerializerSettings Settings
        {
            get;
            private set;
        }

        public JSONSerializerDeserializer()
        {
            var contractResolver = new CamelCasePropertyNamesContractResolver();
            // Property names become camelCase while dictionary keys keep their case. For example,
            // a property FileName is written as "fileName", but a dictionary key "FileName" stays
            // "FileName".
            contractResolver.NamingStrategy.ProcessDictionaryKeys = false;

            Settings = new JsonSerializerSettings()
            {
                ContractResolver = contractResolver
            };

            this._customizedSerializer = JsonSerializer.Create(Settings);
        }

        /// <summary>
        /// A Request gets id, method and params. An Event gets method and params. A Response gets
        /// id, a "success" field holding the string "true" or "false", and then either error or
        /// result. Any other type gets only the header.
        /// </summary>
        public string Serialize(Message message)
        {
            JObject jsonRPCMessage = new JObject()
            {
                new JProperty(SerializationConstants.JsonRPC, JToken.FromObject(SerializationConstants.JsonRPCVersion))
            };

            if (message.Type == MessageType.Request)
            {
                jsonRPCMessage.Add(SerializationConstants.MessageId, message.Id);
                jsonRPCMessage.Add(SerializationConstants.MessageMethod, message.Method);
                jsonRPCMessage.Add(SerializationConstants.MessageParams, message.PayLoad);
            }
            else if (message.Type == MessageType.Event)
            {
                jsonRPCMessage.Add(SerializationConstants.MessageMethod, message.Method);
                jsonRPCMessage.Add(SerializationConstants.MessageParams, message.PayLoad);
            }
            else if (message.Type == MessageType.Response)
            {
                jsonRPCMessage.Add(SerializationConstants.MessageId, message.Id);
                if (message.Error != null)
                {
                    jsonRPCMessage.Add(SerializationConstants.StrMsgSuccess, "false");
                    jsonRPCMessage.Add(SerializationConstants.MessageError, message.Error);
                }
                else
                {
                    jsonRPCMessage.Add(SerializationConstants.StrMsgSuccess, "true");
                    jsonRPCMessage.Add(SerializationConstants.MessageResult, message.PayLoad);
                }
            }
            return JsonConvert.SerializeObject(jsonRPCMessage, Settings);
        }

        public Message Deserialize(string msg)
        {
            // JObject.Parse throws for malformed text or for JSON that isn't an object.
            JObject jsonRPCMessage = JObject.Parse(msg);
            Message message;

            if (jsonRPCMessage.TryGetValue(SerializationConstants.MessageId, out JToken id))
            {
                // ToString on the id token gives "7" for a numeric 7 and "abc" for the string
                // "abc", without quotes.
                string requestId = id.ToString();
                // Precedence is result, then error, then method. For example, {"id":1,"result":{}}
                // becomes a Response, {"id":1,"error":{}} becomes an Error, and
                // {"id":1,"method":"m"} becomes a Request.
                if (jsonRPCMessage.TryGetValue(SerializationConstants.MessageResult, out JToken token1))
                {
                    message = MessageFactory.Create(MessageType.Response, requestId, string.Empty, token1);
                }
                else if (jsonRPCMessage.TryGetValue(SerializationConstants.MessageError, out JToken token2))
                {
                    message = MessageFactory.Create(MessageType.Error, requestId, string.Empty, token2);
                }
                else
                {
                    jsonRPCMessage.TryGetValue(SerializationConstants.MessageMethod, out JToken method);
                    jsonRPCMessage.TryGetValue(SerializationConstants.MessageParams, out JToken param);
                    // A message with an id but no result, error or method is rejected as an
                    // invalid request. An empty method string still passes here.
                    if (method == null)
                    {
                        throw new OracleVSLangServerException(LangServerErrorCodes.INVALID_REQUEST);
                    }
                    message = MessageFactory.Create(MessageType.Request, requestId, method.ToString(), param);
                }
            }
            else
            {
                jsonRPCMessage.TryGetValue(SerializationConstants.MessageMethod, out JToken method);
                jsonRPCMessage.TryGetValue(SerializationConstants.MessageParams, out JToken param);
                // Without an id, the message is an Event and needs a non-empty method name.
                if (method == null || string.IsNullOrEmpty(method.ToString()))
                {
                    throw new OracleVSLangServerException(LangServerErrorCodes.INVALID_REQUEST);
                }
                message = MessageFactory.Create(MessageType.Event, string.Empty, method.ToString(), param);
            }

            return message;
        }

        public JToken ToJToken<TResult>(TResult payLoad)
        {
            // A null payload yields null, not a JSON null token, so callers must allow for a
            // missing token.
            if (payLoad == null)
            {
                return null;
            }
            return JToken.FromObject(payLoad, this._customizedSerializer);
        }
    }
}
