using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using QuaveVel.DebugAdapterProtocol.Protocol;

namespace QuaveVel.WebSocketIoAdapter
{
    /// <summary>
    /// Builds the typed request object of a received JSON request from its 'command'
    /// </summary>
    internal static class DAPRequestFactory
    {
        /// <summary>
        /// Built once, by reflection, on first use of the class.
        /// </summary>
        private static readonly Dictionary<string, ConstructorInfo> s_constructors = BuildConstructors();

        private static Dictionary<string, ConstructorInfo> BuildConstructors()
        {
            Dictionary<string, ConstructorInfo> result = new Dictionary<string, ConstructorInfo>();
            foreach (Type type in typeof(Request).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Request)) && !t.IsAbstract))
            {
                // every request class has a (int seq, XxxRequestArguments args) constructor
                ConstructorInfo ctor = type.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == 2 && c.GetParameters()[0].ParameterType == typeof(int));
                if (ctor != null)
                {
                    // A throwaway instance is built only to read its command, so every such
                    // constructor must accept null arguments. A duplicate command replaces the
                    // earlier class.
                    Request sample = (Request)ctor.Invoke(new object[] { 0, null });
                    result[sample.command] = ctor;
                }
            }
            return result;
        }

        /// <summary>
        /// The request, or null when the command has no request class
        /// </summary>
        internal static Request Create(JObject message)
        {
            string command = (string)message["command"];
            // A missing or unknown command gives null, not an exception.
            if (command == null || !s_constructors.TryGetValue(command, out ConstructorInfo ctor))
            {
                return null;
            }
            Type argsType = ctor.GetParameters()[1].ParameterType;
            JToken jArgs = message["arguments"];
            // Missing or non-object arguments become a default instance of the arguments type.
            object args = (jArgs != null && jArgs.Type == JTokenType.Object) ? jArgs.ToObject(argsType) : Activator.CreateInstance(argsType);
            // A missing seq becomes 0.
            Request request = (Request)ctor.Invoke(new object[] { (int?)message["seq"] ?? 0, args });
            // requests that hide Arguments/TypedArguments with their own typed property get it set here
            foreach (PropertyInfo property in request.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Set only when the built arguments object fits the property type.
                if (property.Name == "TypedArguments" && property.CanWrite && property.PropertyType.IsInstanceOfType(args))
                {
                    property.SetValue(request, args);
                }
            }
            return request;
        }
    }
}
