// Stand-in for the device SDK's graphics, imaging, input and environment namespaces
// (Sce.PlayStation.Core.*): the few types the game names. Nothing is drawn.
namespace Sce.PlayStation.Core.Graphics
{
	public enum PixelFormat { None, Rgba }

	public enum EnableMode { DepthTest }

	public class FrameBuffer
	{
		public int Width { get; private set; }
		public int Height { get; private set; }

		public void SetColorTarget(Texture2D texture, int level)
		{
			Width = texture.Width;
			Height = texture.Height;
		}

		public void SetDepthTarget(Texture2D depth) { }

		public void Dispose() { }
	}

	public class Texture2D
	{
		public int Width { get; private set; }
		public int Height { get; private set; }

		public Texture2D(int width, int height)
		{
			Width = width;
			Height = height;
		}
	}

	public class GraphicsContext
	{
		FrameBuffer frameBuffer = new FrameBuffer();
		Imaging.ImageRect viewport, scissor;

		public FrameBuffer GetFrameBuffer() { return frameBuffer; }
		public void SetFrameBuffer(FrameBuffer fb) { frameBuffer = fb; }
		public Imaging.ImageRect GetViewport() { return viewport; }
		public void SetViewport(int x, int y, int w, int h) { viewport = new Imaging.ImageRect(x, y, w, h); }
		public void SetViewport(Imaging.ImageRect r) { viewport = r; }
		public Imaging.ImageRect GetScissor() { return scissor; }
		public void SetScissor(int x, int y, int w, int h) { scissor = new Imaging.ImageRect(x, y, w, h); }
		public void SetScissor(Imaging.ImageRect r) { scissor = r; }
		public void Enable(EnableMode mode) { }
		public void Disable(EnableMode mode) { }
		public void SetClearColor(float r, float g, float b, float a) { }
		/// <summary>
		/// Clears nothing in this stub, unlike the SDK's GraphicsContext, whose Clear fills the
		/// frame buffer with the colour given to SetClearColor.
		/// </summary>
		public void Clear() { }
	}
}

namespace Sce.PlayStation.Core.Imaging
{
	public struct ImageRect
	{
		public int X, Y, Width, Height;
		public ImageRect(int x, int y, int w, int h) { X = x; Y = y; Width = w; Height = h; }
	}
}

namespace Sce.PlayStation.Core.Input
{
	internal static class InputNamespace { }
}

namespace Sce.PlayStation.Core.Audio
{
	internal static class AudioNamespace { }
}

namespace Sce.PlayStation.Core.Environment
{
	public enum CommonDialogState { None, Running, Finished }

	public enum CommonDialogResult { OK, Canceled, Error }
}
