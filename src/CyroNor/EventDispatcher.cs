using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace CyroNor
{
	public delegate void DataCallback(ExpandoObject data);

	public class DataEventArgs : EventArgs
	{
		public readonly ExpandoObject data;

		public DataEventArgs(ExpandoObject data)
		{
			this.data = data;
		}
	}

	/// <summary>
	/// Raises an event given as a delegate, or by name to the listeners added for that name. A
	/// handler taking DataEventArgs gets the data wrapped in them, one taking an ExpandoObject gets
	/// the data itself, and any other handler gets the data's "data" member (e.g. a profile list).
	/// </summary>
	public class EventDispatcher
	{
		private Dictionary<string, DataCallback> mListeners = new Dictionary<string, DataCallback>();

		public void AddEventListener(string event_name, DataCallback listener)
		{
			DataCallback listeners;
			mListeners.TryGetValue(event_name, out listeners);
			mListeners[event_name] = listeners + listener;
		}

		public void RemoveEventListener(string event_name, DataCallback listener)
		{
			DataCallback listeners;
			if (mListeners.TryGetValue(event_name, out listeners))
			{
				mListeners[event_name] = listeners - listener;
			}
		}

		public void DispatchEvent(string event_name, ExpandoObject data)
		{
			DataCallback listeners;
			if (mListeners.TryGetValue(event_name, out listeners))
			{
				DispatchEvent(listeners, data);
			}
		}

		/// <summary>
		/// The text goes to the handler as the data's "text" member.
		/// </summary>
		public void DispatchEvent(Delegate handler, string text)
		{
			ExpandoObject data = new ExpandoObject();
			data["text"] = text;
			DispatchEvent(handler, data);
		}

		public void DispatchEvent(Delegate handler, ExpandoObject data = null)
		{
			if (handler == null)
				return;

			Type arg_type = handler.GetType().GetMethod("Invoke").GetParameters()[0].ParameterType;
			object arg = data;
			if (arg_type == typeof(DataEventArgs))
			{
				arg = new DataEventArgs(data);
			}
			else if (data != null && !arg_type.IsInstanceOfType(data))
			{
				arg = data["data"];
			}

			try
			{
				handler.DynamicInvoke(arg);
			}
			catch (TargetInvocationException e)
			{
				// The handler's own exception goes on, not the reflection wrapper.
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
		}
	}
}
