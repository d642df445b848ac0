/*
 * Builds JavaScript snippets for a web view: one forwards data to a global jsBridge object, the
 * other hands a message to window.dispatch.
 */
#nullable enable
namespace MILEVIA.AppCore.Messaging
{
    public static class JSDispatchFactory
    {
        public static string CreateJavascriptDispatchFunction()
        {
            return "function invokeCSharpAction(data) {var res = jsBridge.invokeAction(data); console.log('InvokeCSharpAction using data:',data); console.log('RESULTADO invokeCSharpAction', res); }";
        }

        public static string? CreateJavascriptDispatchCaller(string? dispatchMessage)
        {
            if (string.IsNullOrEmpty(dispatchMessage))
            {
                return null;
            }

            // The message is inserted verbatim as an object literal and its payload string is
            // parsed, so payload must be JSON text, e.g. "[]".
            return $"javascript: (function() {{ var msg = {dispatchMessage}; msg.payload = JSON.parse(msg.payload); /*console.log('Message for dispatch:', msg);*/ window.dispatch(msg); }})()";
        }
    }
}
