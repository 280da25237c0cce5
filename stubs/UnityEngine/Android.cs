// Stand-in for the Unity engine, not the engine itself: the Android bridge, which here makes the
// stand-in class of a Java class's full name from the loaded assemblies.
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class AndroidJavaObject {
		readonly object instance;

		// A class none of the loaded assemblies has is looked for in the assembly named by its package.
		public AndroidJavaObject(string className, params object[] args) {
			Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(t => t != null)
				?? Assembly.Load(className.Substring(0, className.LastIndexOf('.'))).GetType(className, true);
			instance = Activator.CreateInstance(type, args);
		}

		public void Call(string methodName, params object[] args) {
			instance.GetType().GetMethod(methodName).Invoke(instance, args);
		}
	}
}
