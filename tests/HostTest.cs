using System;
using System.Globalization;
using System.IO;
using Host;
using UnityEngine;
using ValnoNor.History;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>Each test runs the program from nothing, in a data folder of its own, as the host does.</summary>
	public abstract class HostTest : IDisposable
	{
		protected readonly string Data = Path.Combine(Path.GetTempPath(), "valnonor-test-" + Guid.NewGuid().ToString("N"));
		protected readonly StringWriter Output = new StringWriter();
		readonly TextWriter _console = Console.Out;
		// a test may set the device's culture; it is put back when the test ends
		readonly CultureInfo _culture = CultureInfo.CurrentCulture;

		protected HostTest()
		{
			Console.SetOut(Output);
			SB_SceneHistory.instance.Reset();
			Program.Setup(Data);
		}

		public void Dispose()
		{
			Engine.Reset(Data);
			CultureInfo.CurrentCulture = _culture;
			Console.SetOut(_console);
			Directory.Delete(Data, true);
		}

		/// <summary>Host commands, one a line.</summary>
		protected void Run(params string[] commands)
		{
			foreach (string command in commands) Program.Execute(command);
		}

		protected void Load(string scene)
		{
			Engine.LoadLevel(scene);
			Engine.Run(1f);
		}

		protected T Scene<T>() where T : Component { return Engine.SceneRoot.GetComponent<T>(); }
	}
}
