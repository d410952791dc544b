// Visual Studio host stand-in (see Program.cs): the base of its objects. A HostObject is a proxy
// that stands for the Visual Studio interfaces it is made with: a call of one of their members
// runs the method of the same name and parameter count on the HostObject's class, and a member
// the host does not implement answers E_NOTIMPL (or the default value of its return type).
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace VSHost
{
    public class HostObject : RealProxy, IRemotingTypeInfo
    {
        public const int S_OK = 0;
        public const int S_FALSE = 1;
        public const int E_NOTIMPL = unchecked((int)0x80004001);
        public const int E_FAIL = unchecked((int)0x80004005);
        public const int E_INVALIDARG = unchecked((int)0x80070057);

        private readonly Type[] _interfaces;
        private object _proxy;

        public HostObject(params Type[] interfaces) : base(typeof(MarshalByRefObject))
        {
            _interfaces = interfaces;
        }

        /// <summary>
        /// The object the package sees.
        /// </summary>
        public object Proxy
        {
            get { return _proxy ?? (_proxy = GetTransparentProxy()); }
        }

        public T As<T>() { return (T)Proxy; }

        public string TypeName { get; set; }

        public bool CanCastTo(Type fromType, object o)
        {
            return _interfaces.Any(i => fromType.IsAssignableFrom(i)) || fromType == typeof(object);
        }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            MethodInfo target = (MethodInfo)call.MethodBase;
            object[] args = call.Args;
            if (target.DeclaringType == typeof(object))
            {
                object value = target.Name == "GetType" ? _interfaces[0]
                    : target.Name == "GetHashCode" ? System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this)
                    : target.Name == "Equals" ? (object)ReferenceEquals(Proxy, args[0]) : ToString();
                return new ReturnMessage(value, args, args.Length, call.LogicalCallContext, call);
            }
            MethodInfo impl = GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.Name == ShortName(target.Name) && m.GetParameters().Length == args.Length
                    && m.DeclaringType != typeof(RealProxy) && m.DeclaringType != typeof(object));
            try
            {
                object result;
                if (impl != null)
                    result = impl.Invoke(this, args);
                else
                {
                    if (Environment.GetEnvironmentVariable("VSHOST_TRACE") != null && target.DeclaringType.Name != "IVsTaskEvents")
                        Console.Error.WriteLine("[host] not implemented: " + target.DeclaringType.Name + "." + target.Name);
                    result = target.ReturnType == typeof(int) ? (object)E_NOTIMPL
                        : target.ReturnType.IsValueType && target.ReturnType != typeof(void) ? Activator.CreateInstance(target.ReturnType) : null;
                    ParameterInfo[] parameters = target.GetParameters();
                    for (int i = 0; i < args.Length; i++)
                    {
                        Type type = parameters[i].ParameterType;
                        if (parameters[i].IsOut && type.IsByRef && type.GetElementType().IsValueType)
                            args[i] = Activator.CreateInstance(type.GetElementType());
                    }
                }
                return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
            }
            catch (TargetInvocationException e)
            {
                return new ReturnMessage(e.InnerException, call);
            }
        }

        // Explicit implementations are named "Namespace.Interface.Member".
        private static string ShortName(string name)
        {
            return name.Substring(name.LastIndexOf('.') + 1);
        }
    }
}
