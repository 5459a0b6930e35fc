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
			new Thread(() =>
			{
				while (true)
				{
					Thread.Sleep(20);
					List<SerialPort> ports = new List<SerialPort>();
					foreach (FieldInfo form in typeof(My.MyProject.MyForms).GetFields(fields))
					{
						object instance = form.GetValue(My.MyProject.Forms);
						foreach (FieldInfo field in form.FieldType.GetFields(fields))
						{
							if (instance != null && field.FieldType == typeof(SerialPort) && field.GetValue(instance) is SerialPort port)
							{
								ports.Add(port);
							}
						}
					}
					foreach (SerialPort port in ports)
					{
						try
						{
							if (port.IsOpen && port.BytesToRead > 0)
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
