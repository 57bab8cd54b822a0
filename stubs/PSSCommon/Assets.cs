// Stand-in for the engine's asset types (PSSCommon.AssetSet, HSTexture, Model, Shader, SimpleFont,
// audio, particles, lights). Nothing is loaded from disk, rendered or played: every texture is a
// blank placeholder that keeps its file name, sounds and shaders are non-null objects. Asset sets
// run their load steps for real, and fonts measure text for real with fixed glyph cells.
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace PSSCommon
{
	public abstract class AssetSet
	{
		public delegate void LoadProgressCallback();

		protected virtual void HandleLoad() { }
		protected virtual IEnumerable<int> HandleSteppedLoad() { yield break; }

		public void Load() { Load(null); }

		/// <summary>Runs HandleLoad, then each step of HandleSteppedLoad, calling cb after each.</summary>
		public void Load(LoadProgressCallback cb)
		{
			HandleLoad();
			if (cb != null) cb();
			foreach (int step in HandleSteppedLoad())
			{
				if (cb != null) cb();
			}
		}

		/// <summary>The placeholders hold nothing to free.</summary>
		public void Dispose() { }
	}

	public class HSTexture
	{
		public const int PlaceholderSize = 64;

		public string Name { get; private set; }
		public int Width { get; private set; }
		public int Height { get; private set; }

		HSTexture(string name, int width, int height)
		{
			Name = name;
			Width = width;
			Height = height;
		}

		/// <summary>Never fails: a blank placeholder of one fixed size that keeps its file name.</summary>
		public static HSTexture LoadFromPNG(string path)
		{
			return new HSTexture(System.IO.Path.GetFileName(path), PlaceholderSize, PlaceholderSize);
		}

		public static HSTexture LoadFromPNG(string path, PixelFormat format) { return LoadFromPNG(path); }

		public static HSTexture CreateRenderTarget(string name, int width, int height, PixelFormat format)
		{
			return new HSTexture(name, width, height);
		}

		public Texture2D PSSTexture { get { return new Texture2D(Width, Height); } }

		public void Dispose() { }
	}

	public class Shader
	{
		public enum ShaderUniform { ModelTranslation, MainTexture, MaterialAmbient, PrimaryUVscaleOffset, Texture0, MaterialCol, MaterialUV, CentrePointAndDistance }

		public static readonly ShaderUniform standardUniform_color = ShaderUniform.MaterialCol;
		public static readonly ShaderUniform standardUniform_texture0 = ShaderUniform.Texture0;
		public static readonly ShaderUniform standardUniform_textureCrop0 = ShaderUniform.MaterialUV;

		public static Shader ActiveShader;

		public string Name { get; private set; }

		public Shader(string name) { Name = name; }

		public static Shader LoadFromFile(string path) { return new Shader(path); }

		public void SetUniform(ShaderUniform uniform, Vector4 value) { }
		public void SetUniform(ShaderUniform uniform, int unit, HSTexture texture) { }
		public void SetUniformCol(ShaderUniform uniform, uint colour) { }
	}

	public static class Shaders
	{
		public delegate void LoadProgressCallback();

		public enum RenderingFeatures { Default }

		public static RenderingFeatures AllowedRenderingFeatures;

		public static readonly Shader Standard2D = new Shader("Standard2D");
		public static readonly Shader Standard2DNoTex = new Shader("Standard2DNoTex");
		public static readonly Shader Standard3D = new Shader("Standard3D");
		public static readonly Shader Standard3DUnlit = new Shader("Standard3DUnlit");

		public static void LoadOtherShaders(LoadProgressCallback cb)
		{
			if (cb != null) cb();
		}
	}

	public class Model
	{
		public class Part
		{
			public Vector3 minBounds;
			public HSTexture DiffuseTex;
		}

		public readonly List<Part> Parts = new List<Part>();

		/// <summary>A model with no parts.</summary>
		public static Model Load(string path) { return new Model(); }

		public delegate bool PartCallback(Part part);

		public void Render(ref Matrix4 m, LightManager.LightSetup lights, Shader shader, PartCallback perPart)
		{
			foreach (Part p in Parts)
			{
				if (perPart != null) perPart(p);
			}
		}
	}

	public class ParticleDefinition
	{
		public Vector3 InitialVelocity;
		public Vector3 InitialVelocityRange;
		public HSTexture Tex;
		public Vector3 Gravity;
		public float MinSize, MaxSize;
		public int MinLife, MaxLife;
		public int EndOfLifeFadePeriod;
	}

	public class ParticleSystem : Actor
	{
		public ParticleSystem(ParticleDefinition definition, int maxParticles) { }

		public void Emit(Vector3 pos, int count) { }
	}

	public class Light : Entity
	{
		public static Light CreateAmbient(uint colour) { return new Light(); }
		public static Light CreateDir(Vector3 dir, uint colour) { return new Light(); }
	}

	public static class LightManager
	{
		public class LightSetup { }

		public static void SetLightUniformsForNoLighting() { }
	}

	public class AudioSample
	{
		public string Name { get; private set; }

		public static AudioSample LoadFromWAV(string path) { return new AudioSample { Name = path }; }

		public AudioInstance PlayOneShot() { return PlayOneShot(1f); }
		public AudioInstance PlayOneShot(float volume) { return new AudioInstance { Volume = volume }; }
		public AudioInstance PlayLoop(float volume) { return new AudioInstance { Volume = volume }; }
	}

	public class AudioInstance
	{
		public float Volume;

		public bool IsPlaying() { return false; }
		public void FadeOut(float seconds) { }
		public void Stop() { }
		public void Dispose() { }
	}

	public class SoundEffect
	{
		public string Name { get; private set; }
		public int maxInstances;

		public SoundEffect(string path, float volume, float minPitch, float maxPitch, bool multiple) { Name = path; }

		public AudioInstance PlayOneShot() { return new AudioInstance(); }
		public AudioInstance PlayOneShot(bool loop) { return new AudioInstance(); }
	}

	public static class AudioManager
	{
		public static float EffectVolume = 1f;
		public static float BGMVolume = 1f;
		public static float BGMFade = 1f;

		static string currentBGM;

		public static void PlayBGM(string path, bool loop) { currentBGM = path; }
		public static void QueueBGM(string path) { currentBGM = path; }
		public static void StopBGM() { currentBGM = null; }
		public static string GetCurrentBGM() { return currentBGM; }
	}
}
