// The test base: each test starts from a clean engine stand-in and data folder, with the example's
// host setup and scene builders, and a content server stand-in on a free port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using uninterop;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets a fresh data folder, English as the system language, a gyroscope, and static
/// events holding only the subscribers they had when this type was first used. Dispose resets the
/// Host afterwards.
/// </summary>
public abstract class HostTest : IDisposable
{
	/// <summary>
	/// The process id keeps separate test processes from sharing a folder. The constructor empties
	/// the folder before every test.
	/// </summary>
	protected static readonly string DataDir = Path.Combine(Path.GetTempPath(), "arscenes-tests-" + Environment.ProcessId);
	/// <summary>
	/// A single content server is started lazily by the Server property and is then shared by every
	/// test in the process.
	/// </summary>
	static ContentServer sServer;
	static int sPort;
	/// <summary>
	/// These values are read once, when this type is initialised and before any test constructor
	/// runs. Each test restores them, so subscribers added by earlier tests are dropped.
	/// </summary>
	static readonly object sInitialMovementStarted = StaticEvent(typeof(GameController), "MovementStarted").GetValue(null);
	static readonly object sInitialMovementFinished = StaticEvent(typeof(GameController), "MovementFinished").GetValue(null);
	/// <summary>
	/// Receives each line passed to HostApp.Setup's callback. The callback adds under a lock on
	/// this list.
	/// </summary>
	protected readonly List<string> Lines = new List<string>();

	protected HostTest()
	{
		if (Directory.Exists(DataDir)) Directory.Delete(DataDir, true);
		Directory.CreateDirectory(DataDir);
		Application.systemLanguage = SystemLanguage.English;
		SystemInfo.supportsGyroscope = true;
		HostApp.Setup(DataDir, line => { lock (Lines) Lines.Add(line); });
		// Static events outlive scenes as they do in Unity; each test starts without old subscribers.
		StaticEvent(typeof(UnityNativeInterop), "OnNativeViewResult").SetValue(null, null);
		StaticEvent(typeof(GameController), "MovementStarted").SetValue(null, sInitialMovementStarted);
		StaticEvent(typeof(GameController), "MovementFinished").SetValue(null, sInitialMovementFinished);
		// Cleared here so that tests asserting on ErrorCount count only their own errors.
		Host.ErrorCount = 0;
	}

	/// <summary>
	/// Virtual so that subclasses can release their own resources first and then call this.
	/// </summary>
	public virtual void Dispose() { Host.Reset(); }

	/// <summary>
	/// Finds the private static field behind a static event. Setting that field replaces the
	/// event's whole subscriber list, and null removes every subscriber.
	/// </summary>
	static FieldInfo StaticEvent(Type type, string name) { return type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic); }

	protected static int FreePort()
	{
		// Port 0 lets the operating system choose a free loopback port. The listener is stopped
		// right away, so the caller can bind to that port.
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	protected static ContentServer Server
	{
		get
		{
			// Serves the content folder copied next to the test assembly.
			if (sServer == null) { sPort = FreePort(); sServer = new ContentServer(Path.Combine(AppContext.BaseDirectory, "content"), sPort); }
			return sServer;
		}
	}

	/// <summary>Boots, then points the interop's server settings at the test content server.</summary>
	protected void Boot()
	{
		HostApp.Boot();
		// Evaluating Server starts the shared server if it is not running yet, which also sets
		// sPort before it is read.
		PointAt("127.0.0.1:" + (Server == null ? 0 : sPort));
	}

	protected static void PointAt(string hostAndPort)
	{
		foreach (FieldInfo f in typeof(UnityNativeInterop).GetFields(BindingFlags.Public | BindingFlags.Static)) {
			string s = f.GetValue(null) as string;
			if (s != null && s.Contains("//127.0.0.1:")) f.SetValue(null, Regex.Replace(s, @"127\.0\.0\.1:\d+", hostAndPort));
		}
	}

	protected void Load(string scene) { HostApp.SendToInterop("LoadScene", scene); }
	protected void Native(string json) { HostApp.SendToInterop("NativeViewResult", json); }
	/// <summary>
	/// Returns a copy taken under the lock, so callers can index and filter it while native calls
	/// keep arriving.
	/// </summary>
	protected static List<string> Calls { get { lock (HostApp.NativeCalls) return new List<string>(HostApp.NativeCalls); } }
	/// <summary>
	/// Returns every call from index mark onwards, so the mark is usually Calls.Count taken before
	/// an action.
	/// </summary>
	protected static List<string> CallsSince(int mark) { List<string> all = Calls; return all.GetRange(mark, all.Count - mark); }
	protected static bool RunUntil(Func<bool> condition, float seconds = 10) { return Host.RunUntil(condition, seconds); }
	protected static void Run(float seconds) { Host.Run(seconds); }
	/// <summary>
	/// Runs frames until no simulated touch is pending, then one more frame so that handlers
	/// reacting to the last touch have run.
	/// </summary>
	protected static void Touches() { while (Host.TouchesPending) Host.Frame(); Host.Frame(); }
	protected static T Find<T>(string name) { return GameObject.Find(name).GetComponent<T>(); }
	protected static object Field(object target, string name)
	{
		// Walks up through the base types, because GetField on a derived type does not return
		// private fields declared in its base classes.
		for (Type t = target.GetType(); t != null; t = t.BaseType) {
			FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
			if (f != null) return f.GetValue(target);
		}
		throw new MissingFieldException(name);
	}
	protected static object Call(object target, string name, params object[] args)
	{
		// Only the runtime type's own methods and inherited non-private ones are searched.
		// GetMethod throws if the name is overloaded.
		return target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
	}
}
