// Stand-in for the engine's system, display and renderer (PSSCommon.HSSystem, DisplayManager,
// Renderer, RenderStateManager). HSSystem.Run is the frame loop at 30 frames a second in real time,
// driven by the device console on standard input. Nothing is drawn: DrawLog records what a frame
// would draw so the console's `screen` command can print it.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace PSSCommon
{
	public static class HSSystem
	{
		public enum DeviceType { Vita, Psp2Refresh }

		/// <summary>The stand-in is a Vita: its 544 x 960 screen held upright.</summary>
		public static DeviceType Device { get { return DeviceType.Vita; } }

		public static Random GenericPRNG = new Random();

		public static void Init(bool unused)
		{
			Directory.CreateDirectory("/Documents");
		}

		/// <summary>One frame: touches, a queued scene switch, Update, Simulate, Render.</summary>
		public static void RunFrame()
		{
			TouchManager.Advance();
			HSScene.SwitchQueuedScene();
			HSScene scene = HSScene.GetActiveScene();
			if (scene != null)
			{
				scene.Update();
				scene.Simulate();
			}
			Renderer.RenderFrame();
		}

		/// <summary>The game loop: 30 frames a second, commands from standard input between frames.</summary>
		public static void Run()
		{
			BlockingCollection<string> lines = new BlockingCollection<string>();
			Thread reader = new Thread(() =>
			{
				string line;
				while ((line = Console.In.ReadLine()) != null) lines.Add(line);
				lines.CompleteAdding();
			});
			reader.IsBackground = true;
			reader.Start();

			DeviceConsole console = new DeviceConsole();
			Stopwatch clock = Stopwatch.StartNew();
			long frame = 0;
			while (true)
			{
				while (console.Idle)
				{
					string line;
					if (!lines.TryTake(out line))
					{
						if (lines.IsCompleted) return;
						break;
					}
					if (!console.Execute(line)) return;
				}
				console.StepFrame();
				RunFrame();
				frame++;
				long wait = frame * 1000 / 30 - clock.ElapsedMilliseconds;
				if (wait > 0) Thread.Sleep((int)wait);
			}
		}
	}

	public static class DisplayManager
	{
		public enum DeviceOrientation { Portrait, Landscape, Landscape_Left, Landscape_Right }

		public static DeviceOrientation Orientation = DeviceOrientation.Portrait;

		public static int MainDisplayWidth { get { return 544; } }
		public static int MainDisplayHeight { get { return 960; } }
		public static float MainDisplayAspectRatio { get { return (float)MainDisplayWidth / MainDisplayHeight; } }
		public static float PerceptualDisplayWidth { get { return MainDisplayWidth; } }
	}

	public static class AccelerometerManager
	{
		public static bool Enabled;
	}

	public static class Renderer
	{
		public static bool lockTo30FPS;
		public static GraphicsContext Context = new GraphicsContext();

		/// <summary>Renders the active scene once.</summary>
		public static void RenderFrame()
		{
			DrawLog.Clear();
			HSScene scene = HSScene.GetActiveScene();
			if (scene != null) scene.Render();
		}
	}

	public static class RenderStateManager
	{
		public static void DisableDepthTest() { }
		public static void EnableDepthTest() { }
		public static void SetAdditiveBlending() { }
		public static void SetNormalBlending() { }
		public static void SetDefault2DTransforms(int width, int height) { }
		public static void SetDefaultDepthWrite() { }
		public static void SetDepthWrite(bool write) { }
		public static void SetViewMatrix2D(ref Matrix4 m) { }
		public static void SetWorldMatrix(ref Matrix4 m) { }
		public static void SetWorldMatrix2D(ref Matrix4 m) { }
	}
}
