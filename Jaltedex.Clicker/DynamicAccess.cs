/*
 * Calls a static method of the wrapped type by name, filling in a placeholder for its one
 * non-array out parameter and returning what the call wrote there. An int result below zero, or an
 * exception thrown inside the call, becomes a ClickerException.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Jaltedex.Clicker
{
    /// <summary>
    /// As we cannot use methods with "out" params, use this to make them.
    /// </summary>
    public class DynamicAccess
    {
        private readonly Type type;

        public DynamicAccess(Type type)
        {
            this.type = type;
        }

        public void Invoke(string method, params object[] args)
        {
            Invoke<object>(method, args);
        }

        public TReturn Invoke<TReturn>(string method, params object[] args)
        {
            try
            {
                var methodInfo = type.GetMethod(method);
                // Array out parameters are excluded, so callers pass buffers such as GetParam's
                // byte[] themselves; more than one remaining out parameter makes SingleOrDefault
                // throw.
                var outParameter = methodInfo.GetParameters().SingleOrDefault(x => x.IsOut && !x.ParameterType.IsArray);
                object[] actualArgs = outParameter == null
                    ? args
                    : AddOutParameter<TReturn>(args, outParameter);

                int result = (int) methodInfo.Invoke(null, actualArgs);
                if (result < 0)
                {
                    throw new ClickerException(method, result, args);
                }
                // Example: GetTime with no arguments is invoked with [default(DateTime)], the call
                // writes the time into slot 0, and that slot is cast to DateTime.
                return outParameter != null ? (TReturn)actualArgs[outParameter.Position] : default(TReturn);
            }
            catch (TargetInvocationException exc)
            {
                throw new ClickerException(method, exc.InnerException, args);
            }
        }

        private static object[] AddOutParameter<TReturn>(object[] args, ParameterInfo outParameter)
        {
            var actualArgs = args.ToList();
            actualArgs.Insert(outParameter.Position, default(TReturn));
            return actualArgs.ToArray();
        }
    }
}
