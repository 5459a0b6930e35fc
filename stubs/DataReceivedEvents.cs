// Stand-in for SerialPort.DataReceived, which Mono never raises on Linux (.NET on Windows does). Built only
// where the build is not on Windows. While bytes wait on an open port held by one of the program's forms,
// it raises that port's own event (its internal OnDataReceived), so the program's handlers run unchanged.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reflection;
using System.Threading;

namespace Manta2_Control_Software
{
	internal static partial class Program
	{
		static partial void StartStandIns()
		{
			const BindingFlags fields = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
			MethodInfo raise = typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(SerialDataReceivedEventArgs) }, null);
			object[] chars = { Activator.CreateInstance(typeof(SerialDataReceivedEventArgs), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { SerialData.Chars }, null) };
			List<KeyValuePair<FieldInfo, FieldInfo>> portFields = new List<KeyValuePair<FieldInfo, FieldInfo>>();
			foreach (FieldInfo form in typeof(My.MyProject.MyForms).GetFields(fields))
			{
				foreach (FieldInfo field in form.FieldType.GetFields(fields))
				{
					if (field.FieldType == typeof(SerialPort))
					{
						portFields.Add(new KeyValuePair<FieldInfo, FieldInfo>(form, field));
					}
				}
			}
			new Thread(() =>
			{
				while (true)
				{
					Thread.Sleep(20);
					foreach (KeyValuePair<FieldInfo, FieldInfo> pair in portFields)
					{
						try
						{
							object instance = pair.Key.GetValue(My.MyProject.Forms);
							if (instance != null && pair.Value.GetValue(instance) is SerialPort port && port.IsOpen && port.BytesToRead > 0)
							{
								raise.Invoke(port, chars);
							}
						}
						catch (Exception)
						{
							// The port closed while it was looked at.
						}
					}
				}
			}) { IsBackground = true, Name = "DataReceived" }.Start();
		}
	}
}
