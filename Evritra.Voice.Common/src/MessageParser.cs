/*
 * Turns JSON text into message objects with Json.NET, then converts their loosely typed Content
 * into the type named by ContentType. Content is declared as object, so the first pass leaves it
 * as a Json.NET token or a plain value. DeserializeIMessage re-reads it as ContentType and
 * recurses into a result that is itself IContentData. IsContentTypeAllowed vets ContentType first.
 * Any exception, including a rejected type, makes the public method log it and return false with a
 * null or default out value.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Reflection;

namespace Evritra.Voice.Common
{
    public class MessageParser
    {
        /// <summary>
        /// Null or empty text returns false. Only the message's Content is converted, not the
        /// message itself. JSON text null yields a null message; reading its Content then throws,
        /// so the method returns false.
        /// </summary>
        public static bool ParseStringToMessage<M>(string msg, out M message) where M : MessageBase
        {
            try
            {
                if (string.IsNullOrEmpty(msg))
                {
                    message = null;
                    return false;
                }
                message = JsonConvert.DeserializeObject<M>(msg);

                IContentData content = message.Content;
                if (content != null && !content.UnSerializable)
                {
                    DeserializeIMessage(content);
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.Instance.Error("MessageParser", "ParseStringToMessage", $"exception={e.Message}");
                message = null;
                return false;
            }
        }

        /// <summary>
        /// Plain deserialization with no ContentType step. JSON text null succeeds and returns true
        /// with a null instance for reference types.
        /// </summary>
        public static bool ParseStringToObject<T>(string msg, out T instance)
        {
            try
            {
                if (string.IsNullOrEmpty(msg))
                {
                    instance = default(T);
                    return false;
                }
                instance = JsonConvert.DeserializeObject<T>(msg);
                return true;
            }
            catch (Exception e)
            {
                Logger.Instance.Error("MessageParser", "ParseStringToObject", $"exception={e.Message}");
                instance = default(T);
                return false;
            }
        }

        /// <summary>
        /// The callback object is itself the IContentData, so its own ContentType and Content are
        /// converted. JSON text null gives a null message, skips conversion and still returns true.
        /// </summary>
        public static bool ParseStringToClientMessageCallback(string msg, out ClientMessageCallback message)
        {
            try
            {
                if (string.IsNullOrEmpty(msg))
                {
                    message = null;
                    return false;
                }
                message = JsonConvert.DeserializeObject<ClientMessageCallback>(msg);

                var content = message as IContentData;
                if (content != null && !content.UnSerializable)
                {
                    DeserializeIMessage(content);
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.Instance.Error("MessageParser", "ParseStringToClientMessageCallback", $"exception={e.Message}");
                message = null;
                return false;
            }
        }

        /// <summary>
        /// Same steps as ParseStringToClientMessageCallback, applied to ServiceMessageCallback.
        /// </summary>
        public static bool ParseStringToServiceMessageCallback(string msg, out ServiceMessageCallback message)
        {
            try
            {
                if (string.IsNullOrEmpty(msg))
                {
                    message = null;
                    return false;
                }
                message = JsonConvert.DeserializeObject<ServiceMessageCallback>(msg);

                var content = message as IContentData;
                if (content != null && !content.UnSerializable)
                {
                    DeserializeIMessage(content);
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.Instance.Error("MessageParser", "ParseStringToServiceMessageCallback", $"exception={e.Message}");
                message = null;
                return false;
            }
        }

        /// <summary>
        /// Replaces message.Content with a value of type message.ContentType and returns true. A
        /// disallowed type throws JsonSerializationException before anything changes; that and
        /// other exceptions reach the public caller's catch.
        /// </summary>
        private static bool DeserializeIMessage(IContentData message)
        {
            if (message == null)
            {
                return false;
            }

            Type type = message.ContentType;

            if (type != null && !IsContentTypeAllowed(type))
            {
                throw new JsonSerializationException($"Unsupported content type {type.FullName}");
            }

            // Takes the first generic DeserializeObject overload with exactly one parameter, which
            // in Json.NET is DeserializeObject<T>(string), and closes it over ContentType.
            var methods = typeof(JsonConvert).GetMethods(BindingFlags.Static | BindingFlags.Public).Where(m => m.Name == "DeserializeObject" && m.IsGenericMethod);
            var parameterTypes = new Type[] { typeof(string) };
            MethodInfo mi = null;

            foreach (var method in methods)
            {
                var pts = method.GetParameters();
                if (pts.Length == parameterTypes.Length)
                {
                    for (int i = 0; i < pts.Length; i++)
                    {
                        if (pts[i].ParameterType != parameterTypes[i])
                        {
                            break;
                        }
                    }

                    mi = method.MakeGenericMethod(type);
                    if (mi != null)
                    {
                        break;
                    }
                }
            }

            if (mi != null)
            {
                // Content is first read as a JSON token, which is written back out as JSON text to
                // deserialize again as the target type.
                var v = mi.Invoke(null, new object[] { JsonConvert.SerializeObject(message.Content) });
                // Example: a JSON 5 first arrives as a long. With ContentType int, it is written
                // as the text 5 and read back as the int 5.
                message.Content = v;

                IContentData content = v as IContentData;
                // True when the new value is not IContentData or has UnSerializable set. Otherwise
                // conversion repeats one level down, and the nested ContentType is vetted as well.
                return content == null || content.UnSerializable || DeserializeIMessage(content);
            }

            return true;
        }

        /// <summary>
        /// Arrays are judged by element type, recursively: int[][] becomes int[], then int, which
        /// is allowed. Otherwise only primitives, string and types from the assembly defining
        /// IContentData pass. decimal, DateTime and List&lt;string&gt; are rejected, being neither
        /// primitive nor from that assembly.
        /// </summary>
        private static bool IsContentTypeAllowed(Type type)
        {
            if (type.IsArray)
            {
                return IsContentTypeAllowed(type.GetElementType());
            }

            return type.IsPrimitive
                || type == typeof(string)
                || type.Assembly == typeof(IContentData).Assembly;
        }
    }
}
