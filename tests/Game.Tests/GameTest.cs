using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts as a fresh launch of the game on a new device: an empty save folder, no
/// objects, and the game's singletons gone.
/// </summary>
public abstract class GameTest : IDisposable
{
	protected readonly string saveFolder;
	private readonly List<HttpListener> mAnswerers = new List<HttpListener>();

	protected GameTest()
	{
		Engine.Reset();
		ResetSingletons();
		Engine.printLog = false;
		saveFolder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(saveFolder);
		Application.persistentDataPath = saveFolder;
	}

	/// <summary>
	/// Quits the game; the next start is a relaunch on the same device.
	/// </summary>
	protected static void Quit()
	{
		Engine.Reset();
		ResetSingletons();
	}

	public virtual void Dispose()
	{
		Quit();
		mAnswerers.ForEach(listener => listener.Close());
		try
		{
			Directory.Delete(saveFolder, true);
		}
		catch (IOException)
		{
		}
	}

	/// <summary>
	/// Static fields that hold an instance of their own class (the singletons).
	/// </summary>
	private static void ResetSingletons()
	{
		foreach (Type type in typeof(EMGame).Assembly.GetTypes())
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (!field.IsInitOnly && !field.IsLiteral && field.FieldType == type)
				{
					field.SetValue(null, null);
				}
			}
		}
	}

	/// <summary>
	/// Starts the game from its first scene and lets it run until the title screen is shown.
	/// </summary>
	protected void BootToTitle()
	{
		Engine.Start("FrontLoader");
		Engine.RunSeconds(3f);
		Assert.Equal("TitleMenu", Application.loadedLevelName);
	}

	protected static GameObject Find(string path)
	{
		return Engine.FindAll(path, false).FirstOrDefault();
	}

	protected static void Press(string path, string method, string argument = null)
	{
		GameObject target = Find(path);
		Assert.True(target != null, path + " is not on screen");
		if (argument == null)
		{
			target.SendMessage(method);
		}
		else
		{
			target.SendMessage(method, argument);
		}
		Engine.Step();
	}

	/// <summary>
	/// Changes a shipped setting until the next quit, which reloads the settings.
	/// </summary>
	protected static void SetSetting(string name, string value)
	{
		Resources.Load<EMSettingCollection>("EMSettings/Settings_001").settings.Find(s => s.name == name).baseValue = value;
	}

	/// <summary>
	/// Runs the action on a device set to that culture.
	/// </summary>
	protected static void InCulture(string name, Action action)
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo(name);
		try
		{
			action();
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}

	protected static PlayerProgression Progression()
	{
		return EMGame.mainGame.GetComponent<GameData>().playerProgression;
	}

	protected static string DialogText(string dialog)
	{
		GameObject text = Find(dialog + "/Text");
		return text == null ? null : text.GetComponent<UILabel>().text;
	}

	/// <summary>
	/// Frames, each one after the server has answered what is under way.
	/// </summary>
	protected static void Run(int frames)
	{
		for (int i = 0; i < frames; i++)
		{
			while (Engine.RequestsPending)
			{
				Thread.Sleep(1);
			}
			Engine.Step();
		}
	}

	/// <summary>
	/// A loopback port that answers every request with the same reply.
	/// </summary>
	protected int Answering(string reply)
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		mAnswerers.Add(listener);
		new Thread(() =>
		{
			try
			{
				while (true)
				{
					listener.GetContext().Response.Close(Encoding.UTF8.GetBytes(reply), false);
				}
			}
			catch (Exception)
			{
			}
		}) { IsBackground = true }.Start();
		return port;
	}
}
