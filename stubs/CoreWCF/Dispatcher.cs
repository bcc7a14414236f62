// Stands in for CoreWCF (CoreWCF.Dispatcher): the operation invokers the generated dispatchers implement
// and the registry they add themselves to.
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace CoreWCF.Dispatcher
{
    public interface IOperationInvoker
    {
        object[] AllocateInputs();

        ValueTask<(object returnValue, object[] outputs)> InvokeAsync(object instance, object[] inputs);
    }

    public static class DispatchOperationRuntimeHelpers
    {
        private static readonly ConcurrentDictionary<string, IOperationInvoker> s_invokers = new ConcurrentDictionary<string, IOperationInvoker>();

        public static void RegisterOperationInvoker(string key, IOperationInvoker invoker)
        {
            s_invokers[key] = invoker;
        }
    }
}
