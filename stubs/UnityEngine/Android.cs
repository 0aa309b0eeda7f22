// Stand-in for the engine's Java bridge: it stands for the device. Calls are recorded and logged; the
// share plug-in's static "instance" gives its object, so the app's calls reach it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public static readonly List<(string className, string method, object[] args)> Calls = new List<(string, string, object[])>();
		public string ClassName { get; }
		public AndroidJavaObject(string className, params object[] args) { ClassName = className; Record("<init>", args); }

		protected void Record(string method, object[] args)
		{
			Calls.Add((ClassName, method, args));
			Debug.Log("Java " + ClassName + "." + method + "(" + string.Join(", ", args.Select(a => a?.ToString() ?? "null")) + ")");
		}
		public void Call(string method, params object[] args) => Record(method, args);
		public T Call<T>(string method, params object[] args) { Record(method, args); return Answer<T>(method); }
		public void CallStatic(string method, params object[] args) => Record(method, args);
		public T CallStatic<T>(string method, params object[] args) { Record(method, args); return Answer<T>(method); }
		public T Get<T>(string field) => Answer<T>(field);
		public T GetStatic<T>(string field) => Answer<T>(field);
		public void Set<T>(string field, T value) => Record("set " + field, new object[] { value });
		public void SetStatic<T>(string field, T value) => Record("set " + field, new object[] { value });

		// An object-valued answer is the class's own instance (as a plug-in's static "instance"); others are defaults.
		T Answer<T>(string member)
		{
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(ClassName + "#" + member);
			if (typeof(T) == typeof(string)) return (T)(object)"";
			return default;
		}
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
