// The player: the host's part of the engine and no more. It loads the first scene, FrontLoader,
// runs 60 frames a second and reads a person's commands from standard input, one a line.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using UnityEngine;

public static class Program
{
	private const float FrameSeconds = 1f / 60f;

	public static int Main(string[] args)
	{
		// Lines from the reader thread queue here in order. CompleteAdding at end of input is what
		// lets the main loop see IsCompleted.
		BlockingCollection<string> commands = new BlockingCollection<string>();
		Thread reader = new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				commands.Add(line);
			}
			commands.CompleteAdding();
		});
		// Because the reader is a background thread, it cannot keep the process alive after Main
		// returns while ReadLine is still blocked.
		reader.IsBackground = true;
		reader.Start();

		Engine.Start("FrontLoader");
		Stopwatch clock = Stopwatch.StartNew();
		double nextFrame = 0;
		while (true)
		{
			string command;
			// This is the milliseconds left until the next frame is due, truncated and never
			// negative. With nextFrame at 0.050 s and 0.045 s elapsed, TryTake waits up to 5 ms
			// for a command.
			int wait = Math.Max(0, (int)((nextFrame - clock.Elapsed.TotalSeconds) * 1000));
			if (commands.TryTake(out command, wait))
			{
				// Commands run before any frame, and nextFrame is not advanced for them. Frames
				// missed while commands ran are then stepped back to back with zero waits until
				// the clock catches up.
				if (!Run(command.Trim()))
				{
					return 0;
				}
				continue;
			}
			// TryTake failed, so either the frame is due or input has ended with the queue empty;
			// the latter ends the player.
			if (commands.IsCompleted)
			{
				return 0;
			}
			Engine.Step();
			nextFrame += FrameSeconds;
		}
	}

	public static bool Run(string command)
	{
		if (command.Length == 0 || command.StartsWith("#"))
		{
			return true;
		}
		string[] words = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		// Missing words, bad numbers and names Find cannot match all throw and are reported below,
		// so a bad line never ends the session. Only quit returns false.
		try
		{
			switch (words[0])
			{
				case "quit":
					return false;
				case "wait":
					Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
					break;
				case "pause":
					// A frame is stepped at once so the pause takes effect before the next
					// command, as with resume and touch.
					Engine.Pause(true);
					Engine.Step();
					break;
				case "resume":
					Engine.Pause(false);
					Engine.Step();
					break;
				case "dump":
					Console.Write(Dump(words.Length > 1 ? Find(words[1]) : null));
					break;
				case "send":
					// Words after the method are joined by single spaces into one string argument;
					// with none, the message is sent without an argument.
					Send(Find(words[1]), words[2], words.Length > 3 ? string.Join(" ", words, 3, words.Length - 3) : null);
					break;
				case "type":
					// The text is everything after the object's name, searched from index 5 just
					// past "type ", so inner spacing is kept: "type Field hi  there" types "hi
					// there".
					Type(Find(words[1]), command.Substring(command.IndexOf(words[1], 5) + words[1].Length).Trim());
					break;
				case "touch":
					Engine.Touch();
					Engine.Step();
					break;
				case "drag":
					Drag(Find(words[1]), float.Parse(words[2], CultureInfo.InvariantCulture), float.Parse(words[3], CultureInfo.InvariantCulture));
					break;
				default:
					Console.WriteLine("unknown command: " + words[0]);
					break;
			}
		}
		catch (Exception e)
		{
			Console.WriteLine("cannot do that: " + e.Message);
		}
		return true;
	}

	/// <summary>
	/// Game time passes frame by frame; a frame waits for the network requests under way, as the
	/// time a request takes passes on a device.
	/// </summary>
	private static void Wait(float seconds)
	{
		// The frame count is seconds times 60, rounded, and at least one: wait 0.5 steps 30 frames
		// and wait 0 steps one.
		for (int frame = 0; frame < Math.Max(1, (int)Math.Round(seconds * 60f)); frame++)
		{
			Stopwatch request = Stopwatch.StartNew();
			// Before each frame, real time passes polling every millisecond while requests are
			// pending, for up to 10 seconds.
			while (Engine.RequestsPending && request.Elapsed.TotalSeconds < 10)
			{
				Thread.Sleep(1);
			}
			Engine.Step();
		}
	}

	/// <summary>
	/// A name or path as GameObject.Find takes it; PATH#N is the N-th match (from 1).
	/// </summary>
	private static GameObject Find(string name)
	{
		int index = 1;
		// A '#' at index 0 stays part of the name. Otherwise "Button#2" looks up "Button" and
		// takes the second match.
		int hash = name.LastIndexOf('#');
		if (hash > 0)
		{
			index = int.Parse(name.Substring(hash + 1), CultureInfo.InvariantCulture);
			name = name.Substring(0, hash);
		}
		List<GameObject> found = Engine.FindAll(name, false);
		if (found.Count < index)
		{
			throw new ArgumentException("no object " + name + (hash > 0 ? "#" + index : ""));
		}
		return found[index - 1];
	}

	private static void Send(GameObject target, string method, string argument)
	{
		// Only an object with an enabled Collider, one a player could press, takes the message.
		Collider collider = target.GetComponent<Collider>();
		if (collider == null || !collider.enabled)
		{
			throw new ArgumentException(target.name + " cannot be pressed");
		}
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

	private static void Type(GameObject target, string text)
	{
		// The UIInput may be on the object itself or on one of its children.
		UIInput input = target.GetComponent<UIInput>() ?? target.GetComponentInChildren<UIInput>();
		if (input == null)
		{
			throw new ArgumentException(target.name + " takes no text");
		}
		input.isSelected = true;
		input.value = text;
		input.isSelected = false;
		Engine.Step();
	}

	private static void Drag(GameObject target, float dx, float dy)
	{
		const int steps = 10;
		// The drag is a press, ten equal OnDrag deltas and a release, each followed by a frame, so
		// it takes 12 frames; "drag X 100 0" moves 10 per step. DontRequireReceiver allows objects
		// that handle none of these messages.
		target.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		Engine.Step();
		for (int i = 0; i < steps; i++)
		{
			target.SendMessage("OnDrag", new Vector2(dx / steps, dy / steps), SendMessageOptions.DontRequireReceiver);
			Engine.Step();
		}
		target.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		Engine.Step();
	}

	private static string Dump(GameObject only)
	{
		StringBuilder text = new StringBuilder();
		// Given an object, only its subtree is written; otherwise the tree of every active root
		// object is written.
		if (only != null)
		{
			Dump(only.transform, 0, text);
		}
		else
		{
			foreach (GameObject go in Engine.AllActiveObjects())
			{
				if (go.transform.parent == null)
				{
					Dump(go.transform, 0, text);
				}
			}
		}
		return text.ToString();
	}

	private static void Dump(Transform t, int depth, StringBuilder text)
	{
		// An inactive object is skipped together with its whole subtree.
		if (!t.gameObject.activeSelf)
		{
			return;
		}
		// Each line is the name, indented two spaces per depth, then the components other than
		// Transform in brackets. A label shows its text in quotes and a sprite its name, e.g.
		// Title [UILabel "Hello"].
		text.Append(new string(' ', depth * 2)).Append(t.gameObject.name);
		List<string> parts = new List<string>();
		foreach (Component c in t.gameObject.GetComponents<Component>())
		{
			if (c is Transform)
			{
				continue;
			}
			string part = c.GetType().Name;
			if (c is UILabel label)
			{
				part += " \"" + label.text + "\"";
			}
			else if (c is UISprite sprite)
			{
				part += " " + sprite.spriteName;
			}
			else if (c is SpriteRenderer renderer && renderer.sprite != null)
			{
				part += " " + renderer.sprite.name;
			}
			parts.Add(part);
		}
		if (parts.Count > 0)
		{
			text.Append(" [").Append(string.Join(", ", parts)).Append(']');
		}
		text.Append('\n');
		foreach (Transform child in t)
		{
			Dump(child, depth + 1, text);
		}
	}
}
