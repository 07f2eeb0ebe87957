/*
 * Part of the stand-in for Visual Studio, which cannot run here. StandIn lets a plain object pass
 * for one or more of EnvDTE's COM interfaces: each call on the interface goes, by member name and
 * argument count, to the plain object's member of that name, ref arguments included. A member the
 * plain object lacks fails loudly with a NotSupportedException naming it.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace RegionsHost
{
	/// <summary>
	/// A proxy that forwards an interface's calls to a plain object.
	/// </summary>
	public class StandIn : RealProxy, IRemotingTypeInfo
	{
		private object _target;
		private Type[] _types;

		private StandIn(object target, Type[] types) : base(types[0])
		{
			_target = target;
			_types = types;
		}

		/// <summary>
		/// Makes target pass for T and for each of the other given interfaces.
		/// </summary>
		public static T Of<T>(object target, params Type[] otherTypes)
		{
			return (T)new StandIn(target, new Type[] { typeof(T) }.Concat(otherTypes).ToArray()).GetTransparentProxy();
		}

		/// <summary>
		/// The plain object behind a proxy made by Of.
		/// </summary>
		public static object Target(object proxy)
		{
			return ((StandIn)RemotingServices.GetRealProxy(proxy))._target;
		}

		public override IMessage Invoke(IMessage msg)
		{
			IMethodCallMessage call = (IMethodCallMessage)msg;
			object[] args = call.Args;
			MethodBase method = call.MethodBase.DeclaringType == typeof(object) ? call.MethodBase :
				_target.GetType().GetMethods().FirstOrDefault(m => m.Name == call.MethodName && m.GetParameters().Length == args.Length);
			if (method == null)
				return new ReturnMessage(new NotSupportedException(call.MethodBase.DeclaringType.Name + "." + call.MethodName + " is not in the stand-in"), call);

			try
			{
				object result = method.Invoke(_target, args);
				return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
			}
			catch (TargetInvocationException e)
			{
				return new ReturnMessage(e.InnerException, call);
			}
		}

		public string TypeName
		{
			get { return _types[0].FullName; }
			set { }
		}

		public bool CanCastTo(Type fromType, object o)
		{
			return _types.Any(t => fromType.IsAssignableFrom(t));
		}
	}
}
