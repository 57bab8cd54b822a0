// Stand-in for the device itself: the console that HSSystem.Run reads on standard input.
// Commands: tap X Y, drag X1 Y1 X2 Y2, wait N, screen, stage FILE, quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Sce.PlayStation.Core;

namespace PSSCommon
{
	public class DeviceConsole
	{
		const int TapFrames = 3;
		const int DragFrames = 10;

		// One action a frame; the console takes the next command when none are left.
		readonly Queue<Action> frames = new Queue<Action>();

		public bool Idle { get { return frames.Count == 0; } }

		/// <summary>Runs the actions of the coming frame.</summary>
		public void StepFrame()
		{
			if (frames.Count > 0) frames.Dequeue()();
		}

		static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

		/// <summary>Queues a command's frames; false on quit.</summary>
		public bool Execute(string line)
		{
			string[] args = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (args.Length == 0) return true;
			try
			{
				switch (args[0])
				{
					case "quit":
						return false;
					case "tap":
						Drag(new Vector2(F(args[1]), F(args[2])), new Vector2(F(args[1]), F(args[2])), TapFrames);
						break;
					case "drag":
						Drag(new Vector2(F(args[1]), F(args[2])), new Vector2(F(args[3]), F(args[4])), DragFrames);
						break;
					case "wait":
						for (int i = int.Parse(args[1]); i > 0; i--) frames.Enqueue(() => { });
						break;
					case "screen":
						PrintScreen();
						break;
					case "stage":
						DebugComms.SetPendingMessage(File.ReadAllText(args[1]));
						break;
					default:
						Console.WriteLine("unknown command: " + args[0]);
						break;
				}
			}
			catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is IOException || e is UnauthorizedAccessException)
			{
				Console.WriteLine("bad command: " + line + " (" + e.Message + ")");
			}
			return true;
		}

		void Drag(Vector2 from, Vector2 to, int moveFrames)
		{
			frames.Enqueue(() => TouchManager.SetFinger(0, from));
			for (int i = 1; i <= moveFrames; i++)
			{
				Vector2 p = from + (to - from) * ((float)i / moveFrames);
				frames.Enqueue(() => TouchManager.SetFinger(0, p));
			}
			frames.Enqueue(() => TouchManager.ReleaseFinger(0));
			frames.Enqueue(() => { });
		}

		public static void PrintScreen()
		{
			HSScene scene = HSScene.GetActiveScene();
			Console.WriteLine("scene " + (scene == null ? "(none)" : scene.GetType().Name));
			foreach (string entry in DrawLog.Entries) Console.WriteLine("  " + entry);
			Console.Out.Flush();
		}
	}
}
