using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading.Tasks;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.Business.Shared
{
    /// <summary>
    /// The IServer of a ServerClient whose Task-returning calls (XAsync) are made as their synchronous twins (X) on a
    /// pool thread. Mono's WCF sends a Task-based operation under the method's own name (XAsync), which the server does
    /// not know, and then waits for an answer that never comes; the synchronous operations work as on .NET. Mono's channel
    /// also hands an answer to whichever of two concurrent calls reads first, so the calls of one channel go one at a time.
    /// </summary>
    public class SynchronousServer : RealProxy
    {
        private static readonly MethodInfo castMethod = typeof(SynchronousServer).GetMethod(nameof(Cast), BindingFlags.NonPublic | BindingFlags.Static);

        private readonly IServer server;

        private SynchronousServer(IServer server)
            : base(typeof(IServer))
        {
            this.server = server;
        }

        public static IServer Create(IServer server)
        {
            return (IServer)new SynchronousServer(server).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage message)
        {
            var call = (IMethodCallMessage)message;
            var method = (MethodInfo)call.MethodBase;
            try
            {
                object result;
                if (typeof(Task).IsAssignableFrom(method.ReturnType) && method.Name.EndsWith("Async"))
                {
                    var synchronousMethod = typeof(IServer).GetMethod(method.Name.Substring(0, method.Name.Length - "Async".Length),
                        method.GetParameters().Select(p => p.ParameterType).ToArray());
                    var task = Task.Run(() => InvokeOnServer(synchronousMethod, call.Args));
                    result = method.ReturnType == typeof(Task) ? task : castMethod.MakeGenericMethod(method.ReturnType.GetGenericArguments()).Invoke(null, new object[] { task });
                }
                else
                {
                    result = InvokeOnServer(method, call.Args);
                }
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
            catch (Exception exception)
            {
                return new ReturnMessage(exception, call);
            }
        }

        private object InvokeOnServer(MethodInfo method, object[] args)
        {
            try
            {
                lock (server)
                {
                    return method.Invoke(server, args);
                }
            }
            catch (TargetInvocationException exception)
            {
                ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                throw;
            }
        }

        private static async Task<T> Cast<T>(Task<object> task)
        {
            return (T)await task;
        }
    }
}
